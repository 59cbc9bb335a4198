/*
 * Routes the platform keyboard's key-down, key-up and text events to a single receiver set by
 * ShowSoftInput and cleared by HideSoftInput; while no receiver is set the events are dropped. The
 * show and hide calls also open and close the keyboard and raise the matching events.
 */
using System;
using Evtero.Events;
using Evtero.Input;

namespace Evtero
{
    public abstract class InputManagerBase<TKeyboard> : IInputManager, IDisposable where TKeyboard : IKeyboard
    {
        public IKeyboard Keyboard { get { return PlatformKeyboard; } }

        public event Action<IEventListener> ShowingSoftInput = listener => {};

        public event Action HiddingSoftInput = () => { }; 

        protected InputManagerBase(TKeyboard keyboard)
        {
            PlatformKeyboard = keyboard;
            keyboard.KeyDown += OnKey;
            keyboard.KeyUp += OnKey;
            keyboard.TextChanged += OnKey;
        }

        public void ShowSoftInput(IEventListener receiver, InputInitialData initialData)
        {
            Keyboard.Show(initialData.Keyboard);
            // The receiver is replaced, not stacked: a second call redirects all later key events
            // and the first receiver gets nothing more.
            Receiver = receiver;
            ShowingSoftInput(receiver);
        }

        public void ShowSoftInput(IEventListener receiver, string initialText)
        {
            ShowSoftInput(receiver, new InputInitialData()
            {
                Keyboard = new KeyboardInitialData()
                { 
                    InputType = KeyboardInputType.Default,
                    Text = initialText,
                }
            });
        }

        public void ShowSoftInput()
        {
            // Shows the keyboard with empty text and no receiver, so typed keys go nowhere.
            ShowSoftInput(null, string.Empty);
        }

        public void HideSoftInput()
        {
            Keyboard.Hide();
            Receiver = null;
            HiddingSoftInput();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~InputManagerBase()
        {
            // The finalizer path does nothing; the keyboard is disposed only through an explicit
            // Dispose call.
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                var keyboard = PlatformKeyboard;
                keyboard.Dispose();
            }
        }

        void OnKey(Event keyEvent)
        {
            if (Receiver != null)
            {
                Receiver.SendEvent(keyEvent);
            }
        }

        protected Evtero.Events.IEventListener Receiver { get; private set; }
        protected readonly TKeyboard PlatformKeyboard;
    }
}
