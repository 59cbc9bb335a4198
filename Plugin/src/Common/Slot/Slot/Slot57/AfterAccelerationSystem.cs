/*
 * Parks entities that have finished accelerating. On each update it reads the current array of
 * entities that carry the relocated-flag component. For each one whose flag is nonzero, it stops
 * the entity, moves it onto a fixed zero line, drops its acceleration interpolation and raises
 * EntityAccelerated. The constructor looks up the component indices and the filtered entity holder
 * once, so Update only reads them.
 */
namespace Plugin.Common.Slot.Slot.Slot57
{
    using System;
    using Evtero;
    using Evtero.Entities;
    using Index = Evtero.Entities.Index;
    using ReelsEngine;
    using ReelsEngine.Components;

    internal class AfterAccelerationSystem : AbstractSystem
    {
        private readonly Index _relocatedFlagIndex;
        private readonly Index _positionIndex;
        private readonly Index _velocityIndex;

        private IArrayHolder<Entity> _relocatables;
        private readonly Filter _relocatableFilter;
        private readonly InternalReelsConfig _config;
        /// <summary>
        /// Extra shift added to the computed zero line. With the default of 0, the line sits
        /// exactly one symbol height below the config Offset.Y value.
        /// </summary>
        private readonly float _zeroLineAdditionalOffset;

        public event Action<Entity> EntityAccelerated;

        public AfterAccelerationSystem(Engine entitiesEngine, InternalReelsConfig config, float zeroLineOffset = 0f)
            : base(entitiesEngine)
        {
            _config = config;
            _relocatedFlagIndex = entitiesEngine.GetComponentIndex(ComponentNames.RelocatedFlag);
            _relocatableFilter = entitiesEngine.GetFilterByIndex(_relocatedFlagIndex);
            _positionIndex = entitiesEngine.GetComponentIndex(ComponentNames.Position);
            _velocityIndex = entitiesEngine.GetComponentIndex(ComponentNames.Velocity);
            _relocatables = entitiesEngine.GetEntities(_relocatableFilter);
            _zeroLineAdditionalOffset = zeroLineOffset;
        }

        public override void Update(GameTime time)
        {
            var entities = _relocatables.Array;

            for (int i = 0; i < entities.Length; i++)
            {
                // Being in the filter only means the flag component exists. The entity is handled
                // only when the flag's value is nonzero.
                if (entities[i].Get<int>(_relocatedFlagIndex) != 0)
                {
                    entities[i].Set<Vector2D>(_velocityIndex, new Vector2D(0, 0));
                    var pos = entities[i].Get<Vector2D>(_positionIndex);
                    // X is kept and only Y is replaced. For example, Offset.Y = 100, SymbolSize.Y
                    // = 40 and an additional offset of 5 give Y = 65.
                    pos.Y = _config.Offset.Y - _config.SymbolSize.Y + _zeroLineAdditionalOffset;
                    entities[i].Set<Vector2D>(_positionIndex, pos);
                    entities[i].RemoveComponent(ComponentNames.AccelerationInterpolate);

                    // The null check lets the system run when nothing has subscribed to the event.
                    if (EntityAccelerated != null)
                    {
                        EntityAccelerated(entities[i]);
                    }
                }
            }
        }
    }
}
