/*
 * Keeps the registry the entities rely on: component names map to dense indices, registered
 * entities sit in one set, and each cached filter holds the registered entities it matches.
 * Entities call OnRegistered, OnUnregistered and OnComponentsChanged, which keep every cached
 * filter's set current. A filter made after entities are registered is filled from the set of all
 * entities when it is first asked for.
 */
using System.Collections.Generic;

namespace Evtero.Entities
{
    /// <summary>
    /// Holds the entities and the systems that work on them. Update runs the active systems in
    /// UpdateOrder (equal orders in the order they were registered).
    /// </summary>
    public class Engine
    {
        public Engine()
        {
            SystemCollection = new GameComponentCollection<IUpdateable>();
        }

        public GameComponentCollection<IUpdateable> SystemCollection { get; private set; }

        public void Update(GameTime time)
        {
            SystemCollection.Update(time);
        }

        public Index GetComponentIndex(FastString name)
        {
            int value;
            if (!_componentIndices.TryGetValue(name, out value))
            {
                // Indices are handed out in first-seen order: the first new name gets 0, the next
                // 1, which suits Entity's arrays that grow to the index.
                value = _componentIndices.Count;
                _componentIndices.Add(name, value);
            }
            return new Index(value);
        }

        /// <summary>
        /// The same set of components always gives the same filter.
        /// </summary>
        public Filter GetFilterByIndex(params Index[] indices)
        {
            var filter = new Filter(indices);
            Filter existing;
            // Filters are shared by Key, so a second call with the same indices returns the cached
            // filter without rebuilding its set.
            if (_filters.TryGetValue(filter.Key, out existing))
            {
                return existing;
            }
            _filters.Add(filter.Key, filter);
            // Only a newly created filter is filled here; later changes reach it through
            // OnComponentsChanged.
            foreach (var entity in _all.Array)
            {
                if (filter.Matches(entity))
                {
                    filter.Entities.Add(entity);
                }
            }
            return filter;
        }

        /// <summary>
        /// The registered entities the filter selects, kept up to date as entities change.
        /// </summary>
        public IArrayHolder<Entity> GetEntities(Filter filter)
        {
            return filter.Entities;
        }

        public IArrayHolder<Entity> GetAllEntities()
        {
            return _all;
        }

        internal void OnRegistered(Entity entity)
        {
            _all.Add(entity);
            OnComponentsChanged(entity);
        }

        internal void OnUnregistered(Entity entity)
        {
            _all.Remove(entity);
            foreach (var filter in _filters.Values)
            {
                filter.Entities.Remove(entity);
            }
        }

        internal void OnComponentsChanged(Entity entity)
        {
            // Each cached filter is re-checked, adding the entity when it matches and removing it
            // when it no longer does.
            foreach (var filter in _filters.Values)
            {
                if (filter.Matches(entity))
                {
                    filter.Entities.Add(entity);
                }
                else
                {
                    filter.Entities.Remove(entity);
                }
            }
        }

        readonly Dictionary<FastString, int> _componentIndices = new Dictionary<FastString, int>();
        readonly Dictionary<string, Filter> _filters = new Dictionary<string, Filter>();
        readonly SetArray<Entity> _all = new SetArray<Entity>();
    }
}
