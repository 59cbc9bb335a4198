using System;
using Evtero.Content;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene;

namespace Evtero.SceneV2.Widgets
{
    /// <summary>
    /// A pressable scene object. Its looks follow its state machine: a press posts "down", a
    /// release "up". A release over the button clicks it.
    /// </summary>
    public abstract class AbstractButton : SceneObject
    {
        /// <summary>
        /// The states of a button's state machine (named in lower case there).
        /// </summary>
        public enum State
        {
            Up,
            Down
        }

        private bool _down;

        public event Action Clicked;

        public event Action<AbstractButton, Touch, Touch> Up;

        protected AbstractButton(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
            IsTouchable = true;
        }

        public virtual bool Down
        {
            get { return _down; }
            set
            {
                if (_down != value)
                {
                    _down = value;
                    OnDownChanged(value);
                }
            }
        }

        protected virtual void OnDownChanged(bool down)
        {
            PostStateMachineEvent(new FastString((down ? State.Down : State.Up).ToString().ToLowerInvariant()));
        }

        /// <summary>
        /// Clicks the button as a release over it would (Clicked only).
        /// </summary>
        public void DoClick()
        {
            var handler = Clicked;
            if (handler != null)
            {
                handler();
            }
        }

        protected override void OnTouch(AbstractTouchEvent e)
        {
            if (e is TouchEvent)
            {
                Down = true;
                e.Accept();
            }
            else if (e is MoveEvent)
            {
                Down = IsInPoint(((MoveEvent)e).MoveTouch.Location);
            }
            else if (e is CancelTouchEvent)
            {
                Down = false;
            }
            else if (e is UpEvent)
            {
                var upEvent = (UpEvent)e;
                bool pressed = Down;
                Down = false;
                if (pressed && IsInPoint(upEvent.UpTouch.Location))
                {
                    OnClick(upEvent.Touch, upEvent.UpTouch);
                }
            }
        }

        protected virtual void OnClick(Touch touch, Touch upTouch)
        {
            var handler = Up;
            if (handler != null)
            {
                handler(this, touch, upTouch);
            }
            DoClick();
        }
    }
}
