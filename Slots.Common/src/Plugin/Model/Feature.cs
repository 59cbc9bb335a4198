/*
 * A trigger type name with a list of untyped values, as carried in SpinResult's features list.
 */
using System.Collections.Generic;

namespace Slots.Common.Plugin.Model
{
    public class Feature
    {
        public string triggerType { get; set; }
        public List<object> values { get; set; }
    }
}
