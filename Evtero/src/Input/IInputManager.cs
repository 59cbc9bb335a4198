/*
 * Gives the keyboard, and shows or hides soft input reporting to a receiver.
 */
using Evtero.Events;

namespace Evtero.Input
{
    public interface IInputManager
    {
        IKeyboard Keyboard { get; }

        void ShowSoftInput(IEventListener receiver, string initialText);

        void HideSoftInput();
    }
}
