/*
 * Event filter that is added to a scene's filters when enabled and acts on a single event: the
 * first event it filters removes it from the scene again. Setting Enable to false detaches it
 * without waiting for an event.
 */
using Evtero.Events;
using Evtero.Scene;

namespace Plugin.Common.Slot.CustomCheat
{
    class CustomCheatEventFilter : IEventFilter
    {
        private readonly SceneObject _scene;

        public CustomCheatEventFilter(SceneObject scene)
        {
            _scene = scene;
        }

        public bool FilterEvent(IEventListener listener, Event e)
        {
            _scene.EventFilters.Remove(this);
            return true;
        }

        public bool Enable
        {
            set
            {
                if (value)
                {
                    _scene.EventFilters.Add(this);
                }
                else
                {
                    _scene.EventFilters.Remove(this);
                }
            }
        }
    }
}
