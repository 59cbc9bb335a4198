/*
 * Button that tracks a pressed state from touch events and fires its release action. While Enable
 * is false, events skip both this handling and the base handler.
 */
using Evtero.Events;

namespace Evtero.Scene.Widgets
{
    public class Button : AbstractButton
    {
        public Button(Game game, Evtero.Content.IContentManager contentManager)
            : base(game, contentManager)
        { }

        protected override void OnTouch(AbstractTouchEvent e)
        {
            if (Enable)
            {
                if (e is TouchEvent)
                {
                    Down = true;
                }
                else if (e is CancelTouchEvent)
                {
                    Down = false;
                }
                else if (e is MoveEvent)
                {
                    MoveEvent moveEvent = e as MoveEvent;
                    // Sliding off the button releases it and sliding back on presses it again, so
                    // only a lift over the button counts.
                    if (!IsInPoint(moveEvent.MoveTouch.Location))
                    {
                        Down = false;
                    }
                    else
                    {
                        Down = true;
                    }
                }
                else if (e is UpEvent && Down)
                {
                    UpEvent upEvent = e as UpEvent;

                    Down = false;
                    DoUp(upEvent.Touch, upEvent.UpTouch);
                }
                base.OnTouch(e);
            }
        }
    }
}
