using System;
using Evtero.Content;
using Evtero.Events;
using Evtero.Input;

namespace Evtero.SceneV2.Widgets
{
    /// <summary>
    /// A button that keeps its state: Down is the checked state and each click flips it.
    /// </summary>
    public class CheckBox : AbstractButton
    {
        public event Action<bool> StateChanged;

        public CheckBox(Game game, IContentManager contentManager)
            : base(game, contentManager)
        {
        }

        protected override void OnDownChanged(bool down)
        {
            base.OnDownChanged(down);
            var handler = StateChanged;
            if (handler != null)
            {
                handler(down);
            }
        }

        /// <summary>
        /// Presses and slides do not change a check box; only a click does.
        /// </summary>
        protected override void OnTouch(AbstractTouchEvent e)
        {
            if (e is TouchEvent)
            {
                e.Accept();
            }
            var upEvent = e as UpEvent;
            if (upEvent != null && IsInPoint(upEvent.UpTouch.Location))
            {
                OnClick(upEvent.Touch, upEvent.UpTouch);
            }
        }

        protected override void OnClick(Touch touch, Touch upTouch)
        {
            Down = !Down;
            base.OnClick(touch, upTouch);
        }
    }
}
