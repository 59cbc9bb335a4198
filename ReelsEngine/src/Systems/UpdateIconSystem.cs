using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using ReelsEngine.Components;
using Index = Evtero.Entities.Index;

namespace ReelsEngine.Systems
{
    /// <summary>
    /// Gives each icon that comes to rest the icon the enumerator holds for it now, once per rest.
    /// Enumerators that change icons already placed (long icons laid out or cut off after the
    /// icons entered the reel) are shown that way.
    /// </summary>
    public class UpdateIconSystem : AbstractSystem
    {
        private readonly IIconEnumerator _iconEnumerator;
        private readonly IReelsConfig _config;
        private readonly Index _velocityIndex;
        private readonly Index _reelIndex;
        private readonly Index _enumerationIndex;
        private readonly Index _drawIndex;
        private readonly IArrayHolder<Entity> _icons;
        private readonly HashSet<Entity> _updated = new HashSet<Entity>();

        public UpdateIconSystem(Engine engine, IIconEnumerator iconEnumerator, IReelsConfig config) : base(engine)
        {
            _iconEnumerator = iconEnumerator;
            _config = config;
            _velocityIndex = engine.GetComponentIndex(ComponentNames.Velocity);
            _reelIndex = engine.GetComponentIndex(ComponentNames.ReelIndex);
            _enumerationIndex = engine.GetComponentIndex(ComponentNames.EnumerationIndex);
            _drawIndex = engine.GetComponentIndex(ComponentNames.DrawableIndex);
            _icons = engine.GetEntities(engine.GetFilterByIndex(_reelIndex, _enumerationIndex, _drawIndex));
        }

        public override void Update(GameTime time)
        {
            foreach (var entity in _icons.Array)
            {
                var velocity = entity.Get(_velocityIndex);
                if (velocity != null && !Vector2D.Zero.Equals((Vector2D)velocity))
                {
                    _updated.Remove(entity);
                    continue;
                }
                if (!_updated.Add(entity))
                {
                    continue;
                }
                var reel = entity.Get<int>(_reelIndex);
                var enumeration = entity.Get<uint>(_enumerationIndex);
                // As the reel engine lays out its first icons.
                var icon = enumeration < _config.LineCount
                    ? _iconEnumerator.GetInitial(reel, enumeration)
                    : _iconEnumerator.GetNext(reel, enumeration);
                entity.Set(_drawIndex, icon);
            }
        }
    }
}
