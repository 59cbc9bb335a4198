/*
 * On each update, removes the configured component from every entity that carries both that
 * component and the substitute marker, which ReelEngineExtension's SubstituteEntity adds. The
 * entity set comes from a filter built once in the constructor.
 */
using Evtero;
using Evtero.Entities;

namespace Plugin.Common.Slot.ReelEngineExtentions
{
	public class SubstituteSystem : AbstractSystem
    {
        /// <summary>
        /// Because this marker differs from the sticky-wild one, substitutes stay out of
        /// StickyWildSystem's filter.
        /// </summary>
        public static readonly FastString SubstituteMarker = FastString.Make("SubstituteAnim");
        private readonly IArrayHolder<Entity> _wilds;
        private readonly FastString _componentName;
		public SubstituteSystem(Engine engine, FastString componentName) : base(engine)
        {
            _componentName = componentName;
            var index = engine.GetComponentIndex(componentName);
            var markerIndex = engine.GetComponentIndex(SubstituteMarker);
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
