using System.Collections.Generic;
using Evtero;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene;

namespace Slots.Common.Utils
{
    /// <summary>
    /// Lets the player type into text edits: a tap on a configured edit shows the platform's soft
    /// keyboard, and the keyboard's text goes into that edit. Without an input manager (a platform
    /// with no soft keyboard) nothing is shown.
    /// </summary>
    public class VirtualKeyboardController
    {
        private readonly IInputManager _inputManager;
        private readonly Dictionary<TextEdit, TextInputFilter> _configured = new Dictionary<TextEdit, TextInputFilter>();

        public VirtualKeyboardController(IInputManager inputManager = null)
        {
            _inputManager = inputManager;
        }

        public void Configure(TextEdit textEdit)
        {
            if (_configured.ContainsKey(textEdit))
            {
                return;
            }

            var filter = new TextInputFilter(textEdit);
            _configured.Add(textEdit, filter);
            textEdit.EventFilters.Add(filter);
            textEdit.Touch += OnTextEditTouch;
        }

        /// <summary>
        /// Undoes Configure and hides the keyboard.
        /// </summary>
        public void Clear(TextEdit textEdit)
        {
            TextInputFilter filter;
            if (_configured.TryGetValue(textEdit, out filter))
            {
                _configured.Remove(textEdit);
                textEdit.EventFilters.Remove(filter);
                textEdit.Touch -= OnTextEditTouch;
            }
            HideKeyboard();
        }

        public void HideKeyboard()
        {
            if (_inputManager != null)
            {
                _inputManager.HideSoftInput();
            }
        }

        private void OnTextEditTouch(SceneObject sceneObject, Touch touch)
        {
            var textEdit = (TextEdit)sceneObject;
            if (_inputManager != null)
            {
                _inputManager.ShowSoftInput(textEdit, textEdit.Text);
            }
        }

        /// <summary>
        /// Takes the keyboard's text into the edit.
        /// </summary>
        private class TextInputFilter : IEventFilter
        {
            private readonly TextEdit _textEdit;

            public TextInputFilter(TextEdit textEdit)
            {
                _textEdit = textEdit;
            }

            public bool FilterEvent(IEventListener listener, Event e)
            {
                var textEvent = e as TextEvent;
                if (textEvent == null)
                {
                    return false;
                }

                _textEdit.Text = textEvent.Text;
                return true;
            }
        }
    }
}
