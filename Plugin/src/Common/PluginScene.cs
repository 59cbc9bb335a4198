/*
 * Draws its child objects in a coordinate system of its own and maps touch input into that same
 * system. The constructor saves the device's current coordinate system and the one from Utils,
 * then registers the scene as a filter for its own events. Draw switches the device to the scene's
 * system while the children draw, then restores the saved one. FilterEvent rebuilds move, up and
 * touch events with translated touches and sends them on to the listener.
 */
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Input;
using Evtero.Scene;
using Slots.Common;

namespace Plugin.Common
{
    public class PluginScene : SceneObject, IEventFilter
    {
        private Rectangle _baseCoordinateSystem;
        private readonly Rectangle _coorinateSystem;

        public PluginScene(SlotsGame game, IContentManager manager)
            : base(game, manager)
        {
            _baseCoordinateSystem = Game.GraphicsDevice.CoordinateSystem;
            _coorinateSystem = Utils.CoordinateSystem;

            EventFilters.Add(this);
        }

        /// <summary>
        /// Set while a translated event is being sent on, so that if this filter is called again
        /// for that event it returns false at once rather than translating it a second time.
        /// </summary>
        private bool _processing;

        private Touch TranslateTouch(Touch touch)
        {
            var location = touch.Location;

            // Scales from the base system into the scene's system and then adds its origin; 1.0f
            // forces float division. Example: base width 1024, scene width 2048 and X 10 turn X
            // 100 into 210.
            location.X = (int) (1.0f*location.X*_coorinateSystem.Width/_baseCoordinateSystem.Width) + _coorinateSystem.X;
            location.Y = (int) (1.0f*location.Y*_coorinateSystem.Height/_baseCoordinateSystem.Height) + _coorinateSystem.Y;

            return new Touch(location, touch.Time);
        }

        public override void Draw(GameTime time, SpriteBatchManager manager)
        {
            // Flushes first, so that sprites already batched are rendered under the previous
            // coordinate system before it changes.
            manager.Flush();

            Game.GraphicsDevice.CoordinateSystem = _coorinateSystem;

            base.Draw(time, manager);

            // Flushes again so the children's batched sprites render before the base system is put
            // back.
            manager.Flush();

            Game.GraphicsDevice.CoordinateSystem = _baseCoordinateSystem;
        }

        public bool FilterEvent(IEventListener listener, Event e)
        {
            if (_processing)
            {
                return false;
            }
            _processing = true;

            var result = false;

            // MoveEvent and UpEvent are tested before TouchEvent; events of any other type are not
            // sent on, and the method returns false.
            if (e is MoveEvent)
            {
                var moveEvent = (MoveEvent) e;

                listener.SendEvent(new MoveEvent(TranslateTouch(moveEvent.Touch), TranslateTouch(moveEvent.MoveTouch)));

                result = true;
            }
            else if (e is UpEvent)
            {
                var upEvent = (UpEvent) e;

                listener.SendEvent(new UpEvent(TranslateTouch(upEvent.Touch), TranslateTouch(upEvent.UpTouch)));

                result = true;
            }
            else if (e is TouchEvent)
            {
                var touchEvent = (TouchEvent) e;

                var touch = TranslateTouch(touchEvent.Touch);

                listener.SendEvent(new TouchEvent(touch));

                result = true;
            }

            _processing = false;

            return result;
        }
    }
}
