namespace Evtero.Input
{
    // Summary:
    //     Defines a set of initial properties to display on a KeyboardDispatcher.
    public struct KeyboardInitialData
    {
        private string _text;
        
        //
        // Summary:
        //     Gets or sets the type of software keyboard to display on a KeyboardDispatcher.
        public KeyboardInputType InputType;
        //
        // Summary:
        //     Gets or sets the inital text to populate a KeyboardDispatcher with.
        public string Text { get { return _text ?? string.Empty; } set { _text = value; } }
    }
}
