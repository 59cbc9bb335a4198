/*
 * A balance held as a double, with a list of int cards.
 */
using System.Collections.Generic;

namespace Slots.Common.Plugin.Model
{
    public class UserDonInfo
    {
        public double balance { get; set; }
        public List<int> cards { get; set; }
    }
}
