/*
 * Turns each entity's BrakingCalculationInfo into a braking plan. The plan is a velocity curve
 * from its vertical speed down to zero, shaped by the reel's stop easing, plus the slot it rests
 * in, its final position and the enumeration index whose icon it shows at the end. The curve's
 * length is found once per reel for a frame's batch of stopping entities, by numeric integration.
 * It is chosen so the distance braked equals the rest of the current slot plus SlotSize.Y. The
 * icon enumerator is told which win index each slot maps to, and AfterBrakingSystem later steps
 * the curve and applies the final values.
 */
using System;
using Evtero;
using Evtero.Entities;
using ReelsEngine.Components;
using Index = Evtero.Entities.Index;

namespace ReelsEngine.Systems
{
    /// <summary>
    /// Works out how each stopping entity brakes: it runs one more whole reel and ends on the
    /// symbol slot it was in, showing the win tape icon of that slot.
    /// </summary>
    public class BrakingCalculationSystem : AbstractSystem
    {
        /// <summary>
        /// Integration step for the unit curve in the constructor.
        /// </summary>
        private const float INTEGRATION_PRECISION = 0.0001f;

        private readonly Index _reelIndex;
        private readonly Index _brakingInfoIndex;
        private readonly Index _enumerationIndex;
        private readonly InternalReelsConfig _config;
        private readonly IIconEnumerator _iconEnumerator;
        private readonly IntegrationHelper _integrationHelper;
        private readonly IArrayHolder<Entity> _stoppable;
        // Distance covered by the stop easing from speed 1 to 0 in time 1, per reel.
        private readonly float[] _integratedDest;
        /// <summary>
        /// Per-reel braking time; zero means it is not yet worked out for the current batch.
        /// </summary>
        private float[] _integratedTime;

        public BrakingCalculationSystem(Engine engine, InternalReelsConfig config, IIconEnumerator iconEnumerator) : base(engine)
        {
            _config = config;
            _iconEnumerator = iconEnumerator;
            _integrationHelper = new IntegrationHelper();
            _integratedTime = new float[config.ReelCount];
            _integratedDest = new float[config.ReelCount];
            for (int i = 0; i < config.ReelCount; i++)
            {
                // The unit curve goes from speed 1 to 0 over time 1, so its integral is the share
                // of constant-speed distance it covers: about 0.5 for a linear ease.
                _integratedDest[i] = _integrationHelper.Integrate(CreateUnitBraking(i), INTEGRATION_PRECISION);
            }

            _reelIndex = engine.GetComponentIndex(ComponentNames.ReelIndex);
            _brakingInfoIndex = engine.GetComponentIndex(ComponentNames.BrakingCalculationInfo);
            _enumerationIndex = engine.GetComponentIndex(ComponentNames.EnumerationIndex);
            _stoppable = engine.GetEntities(engine.GetFilterByIndex(_brakingInfoIndex, _reelIndex));
        }

        private VelocityInterpolation CreateUnitBraking(int reel)
        {
            return new VelocityInterpolation()
                .WithParameters(1.0f, Vector2D.One, Vector2D.Zero, Vector2D.LinearInterpolation)
                .WithTimeFunction(_config.GetStopEasing(reel));
        }

        public override void Update(GameTime time)
        {
            var entities = _stoppable.Array;
            var symbolHeight = _config.SymbolSize.Y;
            foreach (var entity in entities)
            {
                var reel = entity.Get<int>(_reelIndex);
                var enumerationIndex = entity.Get<uint>(_enumerationIndex);
                var info = entity.Get<BrakingCalculationInfo>(_brakingInfoIndex);
                // Sign of travel: 1, -1, or 0 when the speed is zero.
                var direction = Math.Sign(info.Velocity.Y);

                // The braking time is worked out once per reel, from the first entity: the frames
                // needed to run the rest of its slot plus one whole reel while slowing down.
                if (_integratedTime[reel] <= 0)
                {
                    // Offset inside the current slot. The floor keeps it in the range 0 to symbol
                    // height even for negative positions: Y = 370 with height 150 gives 370 - 300
                    // = 70, plus the info offset.
                    var inSlot = info.Position.Y - (float)Math.Floor(info.Position.Y / symbolHeight) * symbolHeight + info.Offset.Y;
                    // With SlotSize.Y 450, height 150, an in-slot offset of 70 and downward travel
                    // (+1), this gives 450 + 150 - 70 = 530.
                    var distance = _config.SlotSize.Y + symbolHeight - direction * inSlot;
                    // Time to cover the distance at constant speed: 530 at speed 20 takes 26.5
                    // updates.
                    var deltaTime = distance / Math.Abs(info.Velocity.Y);
                    // The first guess scales by the unit curve's distance share: 26.5 / 0.5 = 53.
                    _integratedTime[reel] = deltaTime / _integratedDest[reel];
                    // The curve is integrated again with a step of 1/time, one update on the unit
                    // time scale, and the time is corrected so the stepped curve covers the
                    // planned distance.
                    var integratedDest = _integrationHelper.Integrate(CreateUnitBraking(reel), 1 / _integratedTime[reel]);
                    _integratedTime[reel] = deltaTime / integratedDest;
                }

                var brakingInterpolation = new VelocityInterpolation()
                    .WithParameters(_integratedTime[reel], new Vector2D(0.0f, info.Velocity.Y), Vector2D.Zero, Vector2D.LinearInterpolation)
                    .WithTimeFunction(_config.GetStopEasing(reel));

                // The slot the entity is in now, floored, so positions just above the top give -1.
                // After one whole reel it ends in this same slot.
                var positionInReel = (int)Math.Floor(info.Position.Y / symbolHeight);
                // Moves the index by LineCount in the travel direction: index 40 with LineCount 5
                // moving +1 gives 45. A negative result wraps when cast to uint.
                var finalEnumerationIndex = (uint)(enumerationIndex + _config.LineCount * direction);
                // Slots above the top have no win index mapped and keep the icon the enumerator
                // gives for their index.
                if (positionInReel >= 0)
                {
                    _iconEnumerator.SetMappedWinIndex(reel, positionInReel, finalEnumerationIndex);
                }
                // The rest position is the slot's top edge moved back by the info offset, on the
                // same X.
                var finalPosition = new Vector2D(info.Position.X, positionInReel * symbolHeight - info.Offset.Y);

                // AfterBrakingSystem removes this flag again when braking ends.
                entity.AddComponent(ComponentNames.CalculationReadyFlag, true);
                entity.AddComponent(ComponentNames.PositionInReel, positionInReel);
                entity.AddComponent(ComponentNames.BrakingInterpolate, brakingInterpolation);
                entity.AddComponent(ComponentNames.FinalPosition, finalPosition);
                entity.AddComponent(ComponentNames.FinalEnumerationIndex, finalEnumerationIndex);
                // Without the info component, the entity no longer matches the stoppable filter,
                // so it is not planned again.
                entity.RemoveComponent(ComponentNames.BrakingCalculationInfo);
            }

            // Resetting only after a frame that had stopping entities lets all of a reel's
            // entities in that frame share the time worked out from its first entity.
            if (entities.Length > 0)
            {
                _integratedTime = new float[_config.ReelCount];
            }
        }
    }
}
