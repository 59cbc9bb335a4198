/*
 * Converts raw panel touches from display pixels into CoordinateSystem units. It raises a raw
 * TouchEvent, MoveEvent or UpEvent through Translated, then hands the converted touches to its
 * listeners. Because the raw event goes out before base dispatch, an UpEvent comes before any
 * gesture event fired by the same release.
 */
using System;
using Evtero.Graphics;
using Evtero.Events;

namespace Evtero.Input
{
    public class TouchTranslator : TouchListenerGroup
    {
        public event Action<AbstractTouchEvent> Translated;

        private IGraphicsAdapter adapter;

        public TouchTranslator(IGraphicsAdapter adapter)
        {
            this.adapter = adapter;
        }

        public Point TranslateScreenCoord(Point point)
        {
            // Scales by the CoordinateSystem size over the current display size, then adds the
            // offset. With a 1280-wide display and a 640-wide system at X 100, pixel 640 maps to
            // 420.
            point.X = (int)((float)point.X * CoordinateSystem.Width / adapter.CurrentDisplayMode.Width) + CoordinateSystem.X;
            point.Y = (int)((float)point.Y * CoordinateSystem.Height / adapter.CurrentDisplayMode.Height) + CoordinateSystem.Y;
            
            return point;
        }

        public Rectangle CoordinateSystem
        {
            get; set;
        }
        
        public void DoTranslate(AbstractTouchEvent ev)
        {
            // With no subscriber, the event is dropped.
            if (Translated != null) 
            {
                Translated(ev);
            }
        }
        
        public override void End(Touch beginTouch, Touch upTouch)
        {
            Touch begin = new Touch(TranslateScreenCoord(beginTouch.Location), beginTouch.Time);
            Touch up = new Touch(TranslateScreenCoord(upTouch.Location), upTouch.Time);

            DoTranslate(new UpEvent(begin, up));

            base.End(begin, up);
        }

        public override void Move(Touch beginTouch, Touch moveTouch)
        {
            Touch begin = new Touch(TranslateScreenCoord(beginTouch.Location), beginTouch.Time);
            Touch move = new Touch(TranslateScreenCoord(moveTouch.Location), moveTouch.Time);

            DoTranslate(new MoveEvent(begin, move));

            base.Move(begin, move);
        }

        public override void Begin(Touch touch)
        {
            Touch begin = new Touch(TranslateScreenCoord(touch.Location), touch.Time);

            DoTranslate(new TouchEvent(begin));

            base.Begin(begin);
        }
    }
}
