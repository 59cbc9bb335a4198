using System;
using Evtero.Events;

namespace Evtero.Input
{
    /// <summary>
    /// The platform's soft keyboard; key and text events come out of it as engine events.
    /// </summary>
    public interface IKeyboard : IDisposable
    {
        event Action<Event> KeyDown;
        event Action<Event> KeyUp;
        event Action<Event> TextChanged;

        void Show(KeyboardInitialData initialData);

        void Hide();
    }
}
