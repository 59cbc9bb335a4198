using Evtero.Events;

namespace Evtero.Scene.Widgets
{
    /// <summary>
    /// A button that keeps its state: each release over it flips Down.
    /// </summary>
    public class CheckBox : AbstractButton
    {
        public CheckBox(Game game, Content.IContentManager contentManager)
            : base(game, contentManager)
        {
        }

        protected override void OnTouch(AbstractTouchEvent e)
        {
            if (!Enable)
            {
                return;
            }
            var upEvent = e as UpEvent;
            if (upEvent != null && IsInPoint(upEvent.UpTouch.Location))
            {
                Down = !Down;
                DoUp(upEvent.Touch, upEvent.UpTouch);
            }
            base.OnTouch(e);
        }
    }
}
