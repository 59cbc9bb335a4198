/*
 * Stores entities per reel in a dictionary keyed by line index, with one dictionary per reel
 * created up front from the reel count.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Entities;

namespace ReelsEngine
{
    public class DefaultEntityCache : IEntityCache
    {
        #region Properties

        private readonly IDictionary<int, Entity>[] _cache;

        #endregion

        public DefaultEntityCache(int reelCount)
        {
            _cache = new IDictionary<int, Entity>[reelCount];
            for (var i = 0; i < reelCount; i++)
            {
                _cache[i] = new Dictionary<int, Entity>();
            }
        }

        #region Implementation of IEntityCache

        public Entity this[int reelIndex, int lineIndex]
        {
            get
            {
                // Reading a line that was never stored throws KeyNotFoundException, and a reel
                // index outside the array throws as well.
                return _cache[reelIndex][lineIndex];
            }
            set
            {
                _cache[reelIndex][lineIndex] = value;
            }
        }

        public Entity[] this[int reelIndex]
        {
            get
            {
                // Returns a new array as a snapshot; its order follows dictionary enumeration and
                // is not guaranteed to be by line index.
                return _cache[reelIndex].Values.ToArray();
            }
        }

        #endregion
    }
}
