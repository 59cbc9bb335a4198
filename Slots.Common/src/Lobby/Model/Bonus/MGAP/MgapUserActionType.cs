/*
 * User actions on the mgap feature; only Try is defined.
 */
namespace Slots.Common.Lobby.Model.Bonus.MGAP
{
    public enum MgapUserActionType
    {
        Try
    }
}
