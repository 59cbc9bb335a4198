/*
 * Interns text into a process-wide table. A dictionary maps each text to its id, and a list holds
 * the texts, with id n at position n - 1. Every way of making a FastString goes through the
 * constructor and Intern, so equal texts always get equal ids, and equality and hashing use only
 * the id. One lock guards both collections for reads and writes, and nothing here removes an
 * entry.
 */
using System;
using System.Collections.Generic;

namespace Evtero
{
    /// <summary>
    /// Interned string: equal texts share one id, so comparing and hashing cost one int.
    /// A null reference counts as the null text (id 0).
    /// </summary>
    public class FastString : IEquatable<FastString>
    {
        /// <summary>
        /// These must stay above Empty and Default, since static fields are set in text order and
        /// Empty needs them.
        /// </summary>
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>(StringComparer.Ordinal);
        static readonly List<string> _strings = new List<string>();
        static readonly object _lock = new object();

        public static readonly FastString Empty = Make(string.Empty);
        public static readonly FastString Default = new FastString(null);

        // Id 0 belongs to the null text.
        readonly int _id;

        public FastString(string value)
        {
            _id = Intern(value);
        }

        public static FastString Make(string value)
        {
            return new FastString(value);
        }

        public static FastString Get(string value)
        {
            return new FastString(value);
        }

        public string String
        {
            get
            {
                if (_id == 0)
                {
                    return null;
                }
                // Locked because another thread may be adding to the list at the same time.
                lock (_lock)
                {
                    return _strings[_id - 1];
                }
            }
        }

        static int IdOf(FastString value)
        {
            // The cast to object skips the overloaded == so that it does not call itself.
            return (object)value == null ? 0 : value._id;
        }

        static string TextOf(FastString value)
        {
            return (object)value == null ? null : value.String;
        }

        static int Intern(string value)
        {
            if (value == null)
            {
                return 0;
            }
            lock (_lock)
            {
                int id;
                if (!_ids.TryGetValue(value, out id))
                {
                    _strings.Add(value);
                    // The id is the list's new count: the first text gets 1 and is read back at
                    // _strings[0].
                    id = _strings.Count;
                    _ids.Add(value, id);
                }
                return id;
            }
        }

        public static implicit operator FastString(string value)
        {
            return new FastString(value);
        }

        public static FastString operator +(FastString a, string b)
        {
            // A null text joins as nothing, so Default + "x" gives "x"; with an int, "reel" + 3
            // gives "reel3".
            return new FastString(TextOf(a) + b);
        }

        public static FastString operator +(FastString a, int b)
        {
            return new FastString(TextOf(a) + b);
        }

        public static bool operator ==(FastString a, FastString b)
        {
            return IdOf(a) == IdOf(b);
        }

        public static bool operator !=(FastString a, FastString b)
        {
            return IdOf(a) != IdOf(b);
        }

        public bool Equals(FastString other)
        {
            return _id == IdOf(other);
        }

        public override bool Equals(object obj)
        {
            var other = obj as FastString;
            return (object)other != null && other._id == _id;
        }

        public override int GetHashCode()
        {
            return _id;
        }

        public override string ToString()
        {
            return String;
        }
    }
}
