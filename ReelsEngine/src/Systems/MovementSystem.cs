/*
 * Advances every entity's position by its velocity once per Update, so velocity is in position
 * units per frame and the frame time is not used.
 */
using Evtero;
using Evtero.Entities;
using ReelsEngine.Components;
using Index = Evtero.Entities.Index;

namespace ReelsEngine.Systems
{
    /// <summary>
    /// Moves every entity that has a position and a velocity by its velocity once per frame.
    /// </summary>
    public class MovementSystem : AbstractSystem
    {
        private readonly Index _positionIndex;
        private readonly Index _velocityIndex;
        private readonly IArrayHolder<Entity> _movable;

        protected InternalReelsConfig config;

        public MovementSystem(Engine engine, InternalReelsConfig config) : base(engine)
        {
            this.config = config;
            _positionIndex = engine.GetComponentIndex(ComponentNames.Position);
            _velocityIndex = engine.GetComponentIndex(ComponentNames.Velocity);
            _movable = engine.GetEntities(engine.GetFilterByIndex(_positionIndex, _velocityIndex));
        }

        public override void Update(GameTime time)
        {
            foreach (var entity in _movable.Array)
            {
                var velocity = entity.Get<Vector2D>(_velocityIndex);
                // Still entities are skipped and their position is not written. Example: position
                // (0, 100) with velocity (0, 12) becomes (0, 112).
                if (velocity.X != 0 || velocity.Y != 0)
                {
                    entity.Set(_positionIndex, entity.Get<Vector2D>(_positionIndex) + velocity);
                }
            }
        }
    }
}
