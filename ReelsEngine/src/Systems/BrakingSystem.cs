/*
 * Stop requests queue up through StopReel and take effect at the next Update. At that point every
 * moving entity of a requested reel loses its acceleration and gets a braking calculation info
 * made from its position and max velocity. Update then checks every braking entity and raises
 * DirectionChange once per reel. A reel counts as turned when its braking interpolation is done or
 * its vertical velocity has stopped or no longer has the sign of its max velocity. _turnedReels
 * records the reels already reported, and stopping a reel again lets it report once more.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using ReelsEngine.Components;
using Index = Evtero.Entities.Index;

namespace ReelsEngine.Systems
{
    /// <summary>
    /// Hands the entities of a reel told to stop over to the braking calculation, and reports when
    /// a braking reel turns (its speed drops to zero or reverses).
    /// </summary>
    public class BrakingSystem : AbstractSystem
    {
        /// <summary>
        /// Raised from Update with the reel number, at most once per stop of that reel.
        /// </summary>
        public event Action<int> DirectionChange;

        private readonly Index _reelIndex;
        private readonly Index _positionIndex;
        private readonly Index _velocityIndex;
        private readonly Index _maxVelocityIndex;
        private readonly Index _brakingIndex;
        private readonly IArrayHolder<Entity> _moving;
        private readonly IArrayHolder<Entity> _braking;
        /// <summary>
        /// Reels asked to stop since the last Update; StopReel adds each reel at most once.
        /// </summary>
        private readonly List<int> _reelsToStop = new List<int>();
        /// <summary>
        /// Reels whose turn has been reported; a reel leaves this set when it is stopped again, so
        /// each stop reports once.
        /// </summary>
        private readonly HashSet<int> _turnedReels = new HashSet<int>();

        public BrakingSystem(Engine engine) : base(engine)
        {
            _reelIndex = engine.GetComponentIndex(ComponentNames.ReelIndex);
            _positionIndex = engine.GetComponentIndex(ComponentNames.Position);
            _velocityIndex = engine.GetComponentIndex(ComponentNames.Velocity);
            _maxVelocityIndex = engine.GetComponentIndex(ComponentNames.MaxVelocity);
            _brakingIndex = engine.GetComponentIndex(ComponentNames.BrakingInterpolate);
            // Entities that can be stopped; StopEntity reads their position and max velocity.
            _moving = engine.GetEntities(engine.GetFilterByIndex(_reelIndex, _positionIndex, _maxVelocityIndex));
            // Braking entities; the turn check needs their velocity, max velocity and braking
            // interpolation.
            _braking = engine.GetEntities(engine.GetFilterByIndex(_reelIndex, _velocityIndex, _maxVelocityIndex, _brakingIndex));
        }

        /// <summary>
        /// The reel stops on the next update.
        /// </summary>
        public void StopReel(int reel)
        {
            if (!_reelsToStop.Contains(reel))
            {
                _reelsToStop.Add(reel);
            }
        }

        /// <summary>
        /// Starts braking from where the entity is, at its full speed.
        /// </summary>
        protected virtual void StopEntity(Entity entity)
        {
            entity.RemoveComponent(ComponentNames.AccelerationInterpolate);
            entity.AddComponent(ComponentNames.BrakingCalculationInfo, new BrakingCalculationInfo
            {
                Position = entity.Get<Vector2D>(_positionIndex),
                Velocity = entity.Get<Vector2D>(_maxVelocityIndex),
                Offset = Vector2D.Zero
            });
        }

        public override void Update(GameTime time)
        {
            if (_reelsToStop.Count > 0)
            {
                // The requests are copied and cleared before any entity is stopped, so a StopReel
                // made during this pass waits for the next Update.
                var reels = _reelsToStop.ToArray();
                _reelsToStop.Clear();
                foreach (var entity in _moving.Array)
                {
                    var reel = entity.Get<int>(_reelIndex);
                    if (Array.IndexOf(reels, reel) >= 0)
                    {
                        StopEntity(entity);
                    }
                }
                // Forgetting the reel's earlier turn lets the check below report the turn of this
                // stop.
                foreach (var reel in reels)
                {
                    _turnedReels.Remove(reel);
                }
            }

            foreach (var entity in _braking.Array)
            {
                var reel = entity.Get<int>(_reelIndex);
                if (_turnedReels.Contains(reel))
                {
                    continue;
                }
                var velocity = entity.Get<Vector2D>(_velocityIndex);
                var maxVelocity = entity.Get<Vector2D>(_maxVelocityIndex);
                var interpolation = entity.Get<VelocityInterpolation>(_brakingIndex);
                // Turned when braking is done or vertical speed is zero or has changed sign: max
                // velocity Y 10 with velocity Y -2 gives -20, which is at most 0.
                if (interpolation.IsDone || velocity.Y * maxVelocity.Y <= 0)
                {
                    // The reel is marked at once, so its other entities are skipped at the check
                    // above and the event fires once per reel.
                    _turnedReels.Add(reel);
                    if (DirectionChange != null)
                    {
                        DirectionChange(reel);
                    }
                }
            }
        }
    }
}
