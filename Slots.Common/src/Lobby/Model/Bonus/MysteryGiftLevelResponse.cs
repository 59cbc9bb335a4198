/*
 * Server reply carrying one level value for the mystery gift.
 */
namespace Slots.Common.Lobby.Model.Bonus
{
    public class MysteryGiftLevelResponse
    {
        public int level { get; set; }
    }
}
