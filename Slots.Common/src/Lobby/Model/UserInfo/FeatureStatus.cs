/*
 * State of a user feature; Off is 0 and so the default.
 */
namespace Slots.Common.Lobby.Model.UserInfo
{
    public enum FeatureStatus
    {
        Off,
        On,
        AvailableToReceive,
        Awarded
    }
}
