/*
 * Holds a pressed flag and raises StateChanged, with the new value, only when Down really changes.
 * Subclasses decide when touches set Down, and they call DoUp to raise Up with the press and
 * release touches. The constructor sets up a ButtonLayout over this button's children.
 */
using System;
using Evtero.Input;

namespace Evtero.Scene.Widgets
{
    /// <summary>
    /// A pressable widget. Down is the pressed state; Up is raised when a press is released over
    /// the button.
    /// </summary>
    public abstract class AbstractButton : Widget
    {
        private bool _down;

        public event Action<AbstractButton, Touch, Touch> Up;

        public event Action<AbstractButton, bool> StateChanged;

        protected AbstractButton(Game game, Content.IContentManager contentManager)
            : base(game, contentManager)
        {
            Layout = new ButtonLayout(this);
        }

        public ButtonLayout Layout { get; private set; }

        public virtual bool Down
        {
            get { return _down; }
            set
            {
                // Setting the current value again raises nothing.
                if (_down != value)
                {
                    _down = value;
                    OnStateChanged(value);
                }
            }
        }

        protected virtual void OnStateChanged(bool down)
        {
            // The handler is copied first, so an unsubscribe between the check and the call cannot
            // leave a null delegate.
            var handler = StateChanged;
            if (handler != null)
            {
                handler(this, down);
            }
        }

        protected virtual void DoUp(Touch touch, Touch upTouch)
        {
            var handler = Up;
            if (handler != null)
            {
                handler(this, touch, upTouch);
            }
        }
    }
}
