/*
 * Starting input settings, holding the keyboard's initial data.
 */
namespace Evtero.Input
{
    public class InputInitialData
    {
        public KeyboardInitialData Keyboard { get; set; }
    }
}
