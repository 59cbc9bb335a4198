/*
 * Server reply wrapping the single Bonus that was created.
 */
namespace Slots.Common.Lobby.Model.Bonus
{
    public class CreateBonusResponse
    {
        public Bonus bonus { get; set; }
    }
}
