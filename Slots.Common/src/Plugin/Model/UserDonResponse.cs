/*
 * Wraps a UserDonInfo in the reply's userDONInfo property.
 */
namespace Slots.Common.Plugin.Model
{
    public class UserDonResponse
    {
        public UserDonInfo userDONInfo { get; set; }
    }
}
