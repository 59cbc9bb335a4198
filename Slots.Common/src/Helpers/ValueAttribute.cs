using System;

namespace Slots.Common.Helpers
{
    /// <summary>
    /// The string an enum member stands for (a folder, a scene id, a wire name); read by String().
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ValueAttribute : Attribute
    {
        public ValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
