/*
 * Turns each reel entity carrying braking-calculation data into a ready-to-run stop. It works out
 * how long the stop easing must run so the reel, starting at its current speed, comes to rest on
 * the symbol grid. It then attaches the braking interpolation, the snapped final position and the
 * final enumeration index. The constructor precomputes one easing integral per reel. Within an
 * Update call, all entities of the same reel share one computed duration, and that cache is
 * cleared after any non-empty batch.
 */
#region Using Directives

using System;
using Evtero;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using ReelsEngine;
using ReelsEngine.Components;
using math = System.Math;

#endregion

namespace Plugin.Common.Slot.Slot.Slot77
{
    internal class BrakingOffsetCalculationSystem : AbstractSystem
    {
        private readonly Index _reelIndex;
        private readonly Index _brakingInfoIndex;
        private readonly Index _enumerationIndex;
        private readonly InternalReelsConfig _config;
        private readonly IIconEnumerator _iconEnumerator;
        readonly IntegrationHelper _integrationHelper;
        readonly IArrayHolder<Entity> _stoppable;
        /// <summary>
        /// For each reel, the distance covered when its stop easing drives a unit velocity to zero
        /// over unit time. This is the fraction of full-speed travel that braking achieves; if it
        /// is 0.5, braking covers half the ground full speed would.
        /// </summary>
        readonly float[] _integratedDest;
        private const float INTEGRATION_PRECISION = 0.0001f;
        /// <summary>
        /// Braking duration per reel. Zero means it is not yet computed in this Update, so later
        /// entities of the same reel reuse the first one's value.
        /// </summary>
        private float[] _integratedTime;

        /// <summary>
        /// Extra symbols of lookahead, added both to the distance target and to the final
        /// enumeration index.
        /// </summary>
        public uint BrakingOffset { get; set; }

        public BrakingOffsetCalculationSystem(Engine engine, InternalReelsConfig config,IIconEnumerator iconEnumerator) : base(engine)
        {
            _config = config;
            _iconEnumerator = iconEnumerator;
            _integrationHelper = new IntegrationHelper();

            _integratedTime = new float[config.ReelCount];
            _integratedDest = new float[config.ReelCount];
            for (int i = 0; i < config.ReelCount; i++)
            {
                var velocityInterpolation = new VelocityInterpolation()
                .WithParameters(1.0f, Vector2D.One, Vector2D.Zero, Vector2D.LinearInterpolation).WithTimeFunction(
                    config.GetStopEasing(i));
                // A coarse fixed step is enough here, because Update integrates again at a step
                // derived from the actual duration.
                _integratedDest[i] = _integrationHelper.Integrate(velocityInterpolation, INTEGRATION_PRECISION);
            }
            
            _reelIndex = engine.GetComponentIndex(ComponentNames.ReelIndex);
            _brakingInfoIndex = engine.GetComponentIndex(ComponentNames.BrakingCalculationInfo);
            _enumerationIndex = engine.GetComponentIndex(ComponentNames.EnumerationIndex);
            // Only entities that hold both the braking info and a reel index are processed.
            Filter filter = engine.GetFilterByIndex(_brakingInfoIndex, _reelIndex);
            _stoppable = engine.GetEntities(filter);
        }

        public override void Update(GameTime time)
        {
            Entity[] entities = _stoppable.Array;
            foreach (Entity entity in entities)
            {
                int reelIndex = entity.Get<int>(_reelIndex);

                uint enumerationIndex = entity.Get<uint>(_enumerationIndex);
                BrakingCalculationInfo info = entity.Get<BrakingCalculationInfo>(_brakingInfoIndex);

                // Only the first entity of a reel in this call computes the duration.
                if (_integratedTime[reelIndex] <= 0)
                {
                    var position = info.Position;
                    var offset = info.Offset;
                    // y is how far the reel sits past the floored symbol boundary shifted by
                    // BrakingOffset, plus the offset. For example, with symbol height 100,
                    // position 250 and BrakingOffset 2, floor(4.5) is 4, so y = 250 - 400 +
                    // offset.Y = -150 + offset.Y.
                    var y = position.Y -
                        (float) math.Floor((position.Y / _config.SymbolSize.Y + BrakingOffset)) *
                        _config.SymbolSize.Y +
                        offset.Y;
                    // Distance left to travel: one slot height plus one symbol, minus y taken
                    // along the direction of motion.
                    var distance = new Vector2D(0, _config.SlotSize.Y + _config.SymbolSize.Y - math.Sign(info.Velocity.Y)*y).Y;
                    var deltaTime = distance/math.Abs(info.Velocity.Y);
                    // First estimate of the duration is the constant-speed time divided by the
                    // easing fraction. For example, 300 units at speed 1500 takes 0.2, and 0.2 /
                    // 0.5 gives 0.4.
                    _integratedTime[reelIndex] = deltaTime/_integratedDest[reelIndex];
                    var velocityInterpolation = new VelocityInterpolation()
                    .WithParameters(1.0f, Vector2D.One, Vector2D.Zero, Vector2D.LinearInterpolation).WithTimeFunction(
                        _config.GetStopEasing(reelIndex));
                    // Integrates again with a step of 1/duration, so longer stops are integrated
                    // more finely, then derives the final duration from the refined fraction.
                    var integratedDest = _integrationHelper.Integrate(velocityInterpolation, 1/_integratedTime[reelIndex]);
                    _integratedTime[reelIndex] = deltaTime/integratedDest;
                }
                // Eases the velocity from its current value down to zero over the computed
                // duration.
                var brakingInterpolation = new VelocityInterpolation()
                    .WithParameters(_integratedTime[reelIndex], new Vector2D(0.0f, info.Velocity.Y), Vector2D.Zero,
                                    Vector2D.LinearInterpolation).WithTimeFunction(_config.GetStopEasing(reelIndex));

                // The row the reel stops on, found by flooring the position in symbol units. A
                // negative row skips the win-index mapping but still sets the final position.
                var confirmedPosInReel = (int) math.Floor((info.Position.Y/_config.SymbolSize.Y));
                if (confirmedPosInReel >= 0)
                {
                    // Adds BrakingOffset plus LineCount in the direction of motion. For negative
                    // velocity the negative product is cast to uint, so with unchecked arithmetic
                    // the sum wraps and effectively subtracts LineCount.
                    _iconEnumerator.SetMappedWinIndex(reelIndex, confirmedPosInReel, enumerationIndex + BrakingOffset + (uint)(_config.LineCount * math.Sign(info.Velocity.Y)));
                }
                var finalPosition = new Vector2D(info.Position.X, confirmedPosInReel*_config.SymbolSize.Y - info.Offset.Y);

                // The same value given to the icon enumerator above, now stored on the entity.
                var finalEnumerationIndex = enumerationIndex + BrakingOffset + (uint)(_config.LineCount * math.Sign(info.Velocity.Y));

                entity.AddComponent(ComponentNames.CalculationReadyFlag, true);
                entity.AddComponent(ComponentNames.PositionInReel, confirmedPosInReel);
                entity.AddComponent(ComponentNames.BrakingInterpolate, brakingInterpolation);
                entity.AddComponent(ComponentNames.FinalPosition, finalPosition);
                entity.AddComponent(ComponentNames.FinalEnumerationIndex, finalEnumerationIndex);
                // After this the entity no longer carries both components the filter requires.
                entity.RemoveComponent(ComponentNames.BrakingCalculationInfo);
            }

            if (entities.Length > 0)
            {
                // A fresh zeroed cache, so the next batch of stopping reels computes its durations
                // again.
                _integratedTime = new float[_config.ReelCount];
            }
        }
    }
}
