/*
 * When read through UserInfo.GetFeature, its key is the class name XPMultiplier.
 */
namespace Slots.Common.Lobby.Model.UserInfo
{
    public class XPMultiplier
    {
        public FeatureStatus Status { get; set; }
        public long timeToEnd { get; set; }
    }
}
