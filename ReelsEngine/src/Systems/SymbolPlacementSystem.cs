using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using ReelsEngine.Components;
using Index = Evtero.Entities.Index;

namespace ReelsEngine.Systems
{
    /// <summary>
    /// Wraps a moving entity that leaves its reel at one end to the other end. Each wrap moves the
    /// entity a whole reel (LineCount symbols), raises its enumeration index by LineCount and gives
    /// it the icon the enumerator holds for the new index.
    /// </summary>
    public class SymbolPlacementSystem : AbstractSystem
    {
        private readonly InternalReelsConfig _config;
        private readonly IIconEnumerator _iconEnumerator;
        private readonly Index _positionIndex;
        private readonly Index _velocityIndex;
        private readonly Index _reelIndex;
        private readonly Index _enumerationIndex;
        private readonly Index _drawIndex;
        private readonly IArrayHolder<Entity> _placeable;
        // Icons set ahead for an enumeration index no entity has reached yet, per reel.
        private readonly Dictionary<uint, int>[] _pendingIds;

        public SymbolPlacementSystem(Engine engine, InternalReelsConfig config, IIconEnumerator iconEnumerator) : base(engine)
        {
            _config = config;
            _iconEnumerator = iconEnumerator;
            _positionIndex = engine.GetComponentIndex(ComponentNames.Position);
            _velocityIndex = engine.GetComponentIndex(ComponentNames.Velocity);
            _reelIndex = engine.GetComponentIndex(ComponentNames.ReelIndex);
            _enumerationIndex = engine.GetComponentIndex(ComponentNames.EnumerationIndex);
            _drawIndex = engine.GetComponentIndex(ComponentNames.DrawableIndex);
            _placeable = engine.GetEntities(engine.GetFilterByIndex(_positionIndex, _velocityIndex, _reelIndex, _enumerationIndex, _drawIndex));
            _pendingIds = new Dictionary<uint, int>[config.ReelCount];
            for (int i = 0; i < _pendingIds.Length; i++)
            {
                _pendingIds[i] = new Dictionary<uint, int>();
            }
        }

        /// <summary>
        /// Sets the icon of the entity of the reel with the enumeration index, or keeps it for the
        /// entity that reaches that index later.
        /// </summary>
        public void SetDrawableId(int drawableId, int reel, uint enumerationId)
        {
            foreach (var entity in _placeable.Array)
            {
                if (entity.Get<int>(_reelIndex) == reel && entity.Get<uint>(_enumerationIndex) == enumerationId)
                {
                    entity.Set(_drawIndex, drawableId);
                    return;
                }
            }
            _pendingIds[reel][enumerationId] = drawableId;
        }

        public override void Update(GameTime time)
        {
            var symbolHeight = _config.SymbolSize.Y;
            var reelHeight = symbolHeight * _config.LineCount;
            var hiddenLines = (int)(System.Math.Abs(_config.Offset.Y) / symbolHeight);
            // The lowest line rests here (see ReelEngine.CreateEntities); the highest one reel
            // height above it.
            var bottom = (_config.LineCount - 1 - hiddenLines) * symbolHeight;

            foreach (var entity in _placeable.Array)
            {
                var velocity = entity.Get<Vector2D>(_velocityIndex);
                var position = entity.Get<Vector2D>(_positionIndex);
                int step;
                if (velocity.Y > 0 && position.Y >= bottom)
                {
                    position.Y -= reelHeight;
                    step = 1;
                }
                else if (velocity.Y < 0 && position.Y < bottom - reelHeight)
                {
                    position.Y += reelHeight;
                    step = -1;
                }
                else
                {
                    continue;
                }

                var reel = entity.Get<int>(_reelIndex);
                var enumeration = (uint)(entity.Get<uint>(_enumerationIndex) + step * _config.LineCount);
                entity.Set(_positionIndex, position);
                entity.Set(_enumerationIndex, enumeration);

                int drawableId;
                if (_pendingIds[reel].TryGetValue(enumeration, out drawableId))
                {
                    _pendingIds[reel].Remove(enumeration);
                }
                else
                {
                    drawableId = _iconEnumerator.GetNext(reel, enumeration);
                }
                entity.Set(_drawIndex, drawableId);
            }
        }
    }
}
