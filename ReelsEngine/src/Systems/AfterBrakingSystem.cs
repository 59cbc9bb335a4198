/*
 * Finishes the stop of braking reel entities. While an entity's braking curve runs, its current
 * value becomes the entity's velocity each update. When the curve ends, the entity is snapped to
 * its final position, given its final icon and line, stripped of the braking components and stored
 * in the entity cache by reel and line. A reel is reported through ReelStoped in the update where
 * an entity of it finishes and none of its entities is left in the braking set. It consumes the
 * components BrakingCalculationSystem adds.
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
    /// Slows braking entities down along their braking curve, puts each on its final slot when the
    /// curve ends and reports a reel once none of its entities brakes any more.
    /// </summary>
    public class AfterBrakingSystem : AbstractSystem
    {
        public event Action<int> ReelStoped;

        private readonly InternalReelsConfig _config;
        private readonly IIconEnumerator _iconEnumerator;
        private readonly Index _reelIndex;
        private readonly Index _lineIndex;
        private readonly Index _velocityIndex;
        private readonly Index _positionIndex;
        private readonly Index _brakingIndex;
        private readonly Index _positionInReelIndex;
        private readonly Index _finalPositionIndex;
        private readonly Index _enumerationIndex;
        private readonly Index _finalEnumerationIndex;
        private readonly Index _drawIndex;
        /// <summary>
        /// Entities that carry a braking curve, a final position and a reel index.
        /// </summary>
        private readonly IArrayHolder<Entity> _braking;
        /// <summary>
        /// Reels with an entity that finished in the current update; cleared at the start of each
        /// Update.
        /// </summary>
        private readonly List<int> _stoppedReels = new List<int>();

        public AfterBrakingSystem(Engine engine, InternalReelsConfig config, IIconEnumerator iconEnumerator, IEntityCache entityCache) : base(engine)
        {
            _config = config;
            _iconEnumerator = iconEnumerator;
            EntityCache = entityCache;
            _reelIndex = engine.GetComponentIndex(ComponentNames.ReelIndex);
            _lineIndex = engine.GetComponentIndex(ComponentNames.LineIndex);
            _velocityIndex = engine.GetComponentIndex(ComponentNames.Velocity);
            _positionIndex = engine.GetComponentIndex(ComponentNames.Position);
            _brakingIndex = engine.GetComponentIndex(ComponentNames.BrakingInterpolate);
            _positionInReelIndex = engine.GetComponentIndex(ComponentNames.PositionInReel);
            _finalPositionIndex = engine.GetComponentIndex(ComponentNames.FinalPosition);
            _enumerationIndex = engine.GetComponentIndex(ComponentNames.EnumerationIndex);
            _finalEnumerationIndex = engine.GetComponentIndex(ComponentNames.FinalEnumerationIndex);
            _drawIndex = engine.GetComponentIndex(ComponentNames.DrawableIndex);
            _braking = engine.GetEntities(engine.GetFilterByIndex(_brakingIndex, _finalPositionIndex, _reelIndex));
        }

        /// <summary>
        /// The stopped entities by reel and line.
        /// </summary>
        public IEntityCache EntityCache { get; set; }

        public override void Update(GameTime time)
        {
            _stoppedReels.Clear();
            foreach (var entity in _braking.Array)
            {
                var interpolation = entity.Get<VelocityInterpolation>(_brakingIndex);
                if (!interpolation.IsDone)
                {
                    entity.Set(_velocityIndex, interpolation.Value);
                    // The curve advances one unit per Update, so its length counts updates,
                    // matching the time BrakingCalculationSystem works out as distance over
                    // per-update speed.
                    interpolation.Step(1);
                    continue;
                }

                var reel = entity.Get<int>(_reelIndex);
                var finalEnumeration = entity.Get<uint>(_finalEnumerationIndex);
                // An entity whose curve fell short of its last wrap still gets the icon of its
                // final enumeration index.
                if (entity.Get<uint>(_enumerationIndex) != finalEnumeration)
                {
                    entity.Set(_enumerationIndex, finalEnumeration);
                    entity.Set(_drawIndex, _iconEnumerator.GetNext(reel, finalEnumeration));
                }

                var hiddenLines = (int)(Math.Abs(_config.Offset.Y) / _config.SymbolSize.Y);
                var line = entity.Get<int>(_positionInReelIndex) + hiddenLines;
                // The entity lands exactly on its planned spot and stops, whatever small error the
                // stepped curve left.
                entity.Set(_positionIndex, entity.Get<Vector2D>(_finalPositionIndex));
                entity.Set(_velocityIndex, Vector2D.Zero);
                entity.Set(_lineIndex, line);
                // Removing these components ends the entity's braking, so it no longer matches the
                // braking filter.
                entity.RemoveComponent(ComponentNames.BrakingInterpolate);
                entity.RemoveComponent(ComponentNames.FinalPosition);
                entity.RemoveComponent(ComponentNames.FinalEnumerationIndex);
                entity.RemoveComponent(ComponentNames.CalculationReadyFlag);
                // Keyed by the line that includes hidden rows; an entity already stored at that
                // reel and line is replaced.
                EntityCache[reel, line] = entity;

                if (!_stoppedReels.Contains(reel))
                {
                    _stoppedReels.Add(reel);
                }
            }

            // A reel with any entity still in the braking set is dropped, so it is reported only
            // once all its entities have finished.
            foreach (var entity in _braking.Array)
            {
                _stoppedReels.Remove(entity.Get<int>(_reelIndex));
            }
            // Each reel is raised at most once, since it was added only when missing.
            foreach (var reel in _stoppedReels)
            {
                if (ReelStoped != null)
                {
                    ReelStoped(reel);
                }
            }
        }
    }
}
