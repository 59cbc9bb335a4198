using System;
using System.Collections.Generic;

namespace Evtero
{
    /// <summary>
    /// Gives each type a small id of its own, in the order types are first asked for.
    /// </summary>
    public class Type2Int
    {
        public static readonly Type2Int Default = new Type2Int();

        public int GetId<T>()
        {
            return GetId(typeof(T));
        }

        public int GetId(Type type)
        {
            lock (_ids)
            {
                int id;
                if (!_ids.TryGetValue(type, out id))
                {
                    id = _ids.Count;
                    _ids.Add(type, id);
                }
                return id;
            }
        }

        readonly Dictionary<Type, int> _ids = new Dictionary<Type, int>();
    }
}
