using System;

namespace Evtero.Entities
{
    /// <summary>
    /// The slot of a component name in an Engine (see Engine.GetComponentIndex).
    /// </summary>
    public class Index : IEquatable<Index>
    {
        public Index(int value)
        {
            Value = value;
        }

        public readonly int Value;

        public bool Equals(Index other)
        {
            return other != null && Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is Index && ((Index)obj).Value == Value;
        }

        public override int GetHashCode()
        {
            return Value;
        }
    }
}
