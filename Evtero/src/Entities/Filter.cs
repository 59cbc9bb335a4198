/*
 * Matches entities against a set of component slots. Matches is true only when the entity holds
 * every slot, so an empty filter matches any entity.
 */
using System.Collections.Generic;

namespace Evtero.Entities
{
    /// <summary>
    /// Selects the registered entities that hold every one of its components.
    /// </summary>
    public class Filter
    {
        internal Filter(IEnumerable<Index> indices)
        {
            _indices = new SortedSet<int>();
            foreach (var index in indices)
            {
                _indices.Add(index.Value);
            }
            Entities = new SetArray<Entity>();
        }

        internal SetArray<Entity> Entities { get; private set; }

        /// <summary>
        /// Indices are kept sorted and without duplicates, so {3, 1, 3} in any order gives the key
        /// "1,3".
        /// </summary>
        internal string Key
        {
            get { return string.Join(",", _indices); }
        }

        internal bool Matches(Entity entity)
        {
            foreach (var index in _indices)
            {
                if (!entity.Has(index))
                {
                    return false;
                }
            }
            return true;
        }

        readonly SortedSet<int> _indices;
    }
}
