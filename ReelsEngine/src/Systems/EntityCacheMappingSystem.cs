/*
 * On every Update, writes each entity that has reel and line components into the cache under its
 * reel and line; with no cache it does nothing.
 */
using Evtero;
using Evtero.Entities;
using ReelsEngine.Components;
using Index = Evtero.Entities.Index;

namespace ReelsEngine.Systems
{
    /// <summary>
    /// Keeps an entity cache up to date: every frame each reel entity is filed under its reel and
    /// line.
    /// </summary>
    public class EntityCacheMappingSystem : AbstractSystem
    {
        private readonly IEntityCache _entityCache;
        private readonly Index _reelIndex;
        private readonly Index _lineIndex;
        private readonly IArrayHolder<Entity> _entities;

        public EntityCacheMappingSystem(Engine engine, IEntityCache entityCache) : base(engine)
        {
            _entityCache = entityCache;
            _reelIndex = engine.GetComponentIndex(ComponentNames.ReelIndex);
            _lineIndex = engine.GetComponentIndex(ComponentNames.LineIndex);
            _entities = engine.GetEntities(engine.GetFilterByIndex(_reelIndex, _lineIndex));
        }

        public override void Update(GameTime time)
        {
            if (_entityCache == null)
            {
                return;
            }
            // Nothing is removed here, and when two entities share a reel and line, the one later
            // in the array is written last.
            foreach (var entity in _entities.Array)
            {
                _entityCache[entity.Get<int>(_reelIndex), entity.Get<int>(_lineIndex)] = entity;
            }
        }
    }
}
