/*
 * Braking system for reels of unequal height. When a reel is stopped, it drops the reel's
 * acceleration interpolation and attaches braking calculation info. That info holds the reel's
 * position, its maximum velocity and a vertical offset that centres a shorter column within the
 * full line count. Component indices are resolved once in the constructor and reused for every
 * stop.
 */
using System;
using System.Collections.ObjectModel;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.Systems;

namespace Plugin.Common.Slot.Slot
{
    class RhombusSlotBrakingSystem: BrakingSystem
    {
        protected readonly InternalReelsConfig _internalReelsConfig;
        protected readonly ReadOnlyCollection<int> _reelsHeight;
        protected readonly IReelsConfig _reelsConfig;

        public RhombusSlotBrakingSystem(Engine engine, InternalReelsConfig internalReelsConfig, IReelsConfig reelsConfig, ReadOnlyCollection<int> reelsHeight) : base(engine)
        {
            _reelsHeight = reelsHeight;
            _internalReelsConfig = internalReelsConfig;
            _reelsConfig = reelsConfig;
            _maxVelocityIndex = engine.GetComponentIndex(ComponentNames.MaxVelocity);
            _positionIndex = engine.GetComponentIndex(ComponentNames.Position);
            _reelIndex = engine.GetComponentIndex(ComponentNames.ReelIndex);
        }
        private readonly Index _maxVelocityIndex, _positionIndex, _reelIndex;

        protected override void StopEntity(Entity entity)
        {
            entity.RemoveComponent(ComponentNames.AccelerationInterpolate);
            // Position, maximum velocity and reel index are read through the indices cached in the
            // constructor; maximum velocity becomes the Velocity of the braking info.
            var position = entity.Get<Vector2D>(_positionIndex);
            var maxVelocity = entity.Get<Vector2D>(_maxVelocityIndex);
            var reel = entity.Get<int>(_reelIndex);
            var offset = CalculateOffset(reel);
            entity.AddComponent<BrakingCalculationInfo>(
                ComponentNames.BrakingCalculationInfo,
                new BrakingCalculationInfo
                {
                    Position = position,
                    Velocity = maxVelocity,
                    Offset = offset
                });
        }

        /// <summary>
        /// The offset is half of the missing height. With SymbolSize.Y 100, LineCount 5 and a reel
        /// of height 3, the offset is (0, 100*(5-3)/2) = (0, 100); a full-height reel gets zero.
        /// reelsHeight needs an entry for every reel index.
        /// </summary>
        internal virtual Vector2D CalculateOffset(int reel)
        {
            return new Vector2D(0, (_internalReelsConfig.SymbolSize.Y*(_reelsConfig.LineCount - _reelsHeight[reel])) / 2);
        }
    }
}
