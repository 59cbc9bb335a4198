/*
 * Keeps wild ids normalized: assigning wildIds passes the list through WireValues, which turns
 * JSON tokens into int values and lists.
 */
using System.Collections.Generic;

namespace Slots.Common.Plugin.Model
{
    public class WildIconInfo
    {
        private List<object> _wildIds;

        public List<object> wildIds
        {
            get { return _wildIds; }
            set { _wildIds = WireValues.Normalize(value); }
        }
    }
}
