/*
 * Deposit box state: the coins and the cap.
 */
namespace Slots.Common.Lobby.Model.DepositBox
{
    public class DepositBoxUserData
    {
        public double coins { get; set; }
        public double cap { get; set; }
    }
}
