/*
 * Movement system that, on each update, adds every movable entity's velocity to its position. It
 * covers entities that carry both Position and Velocity components.
 */
using Evtero;
using Evtero.Entities;
using ReelsEngine.Components;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot.Slot57
{
    public class FreeFallMovementSystem : MovementSystem
    {
        private Index positionIndex;
        private Index velocityIndex;
        private Filter speedFilter;

        private IArrayHolder<Entity> movable;

        public FreeFallMovementSystem(Engine engine, ReelsEngine.InternalReelsConfig config) : base(engine, config)
        {
            positionIndex = engine.GetComponentIndex(ComponentNames.Position);
            velocityIndex = engine.GetComponentIndex(ComponentNames.Velocity);
            speedFilter = engine.GetFilterByIndex(positionIndex, velocityIndex);

            // The holder is fetched once here, and its Array is read again on every Update, so
            // entities added or removed later are seen through it.
            movable = engine.GetEntities(speedFilter);
        }

        /// <summary>
        /// Moves by one whole velocity step per call. For example, position (10, 20) with velocity
        /// (0, 5) becomes (10, 25) after one Update.
        /// </summary>
        public override void Update(GameTime time)
        {
            Entity[] entities = movable.Array;
            for (int i = 0; i < entities.Length; i++)
            {
                Vector2D pos = entities[i].Get<Vector2D>(positionIndex);
                Vector2D vel = entities[i].Get<Vector2D>(velocityIndex);

                pos.X += vel.X;
                pos.Y += vel.Y;

                // The sum is written back with Set; velocity is read but never changed here.
                entities[i].Set(positionIndex, pos);
            }
        }
    }
}
