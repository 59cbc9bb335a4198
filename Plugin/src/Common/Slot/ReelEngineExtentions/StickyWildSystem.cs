/*
 * On each update, strips the configured component from every entity that carries both that
 * component and the sticky-wild marker, and leaves the marker in place. The filtered entity set is
 * fetched once in the constructor, and the same holder is iterated on every update.
 */
using Evtero;
using Evtero.Entities;

namespace Plugin.Common.Slot.ReelEngineExtentions
{
    public class StickyWildSystem : AbstractSystem
    {
        /// <summary>
        /// ReelEngineExtension's sticky helpers use this marker too.
        /// </summary>
        public static readonly FastString StickyWildMarker = FastString.Make("WildAnim");
        private readonly IArrayHolder<Entity> _wilds;
        private readonly FastString _componentName;

        public StickyWildSystem(Engine engine, FastString componentName) : base(engine)
        {
            _componentName = componentName;
            var index = engine.GetComponentIndex(componentName);
            var markerIndex = engine.GetComponentIndex(StickyWildMarker);
            var filter = engine.GetFilterByIndex(index, markerIndex);
            _wilds = engine.GetEntities(filter);
        }

        public override void Update(GameTime time)
        {
            foreach (var wild in _wilds.Array)
            {
                wild.RemoveComponent(_componentName);
            }
        }
    }
}
