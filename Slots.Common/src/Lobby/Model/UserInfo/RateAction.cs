/*
 * Rating choices, with Later as 0 and so the default.
 */
namespace Slots.Common.Lobby.Model.UserInfo
{
    public enum RateAction
    {
        Later,
        RateNow,
        No
    }
}
