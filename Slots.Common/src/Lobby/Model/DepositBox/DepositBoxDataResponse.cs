/*
 * Server reply wrapping the user's deposit box data.
 */
namespace Slots.Common.Lobby.Model.DepositBox
{
    public class DepositBoxDataResponse
    {
        public DepositBoxUserData depositBoxUserData { get; set; }
    }
}
