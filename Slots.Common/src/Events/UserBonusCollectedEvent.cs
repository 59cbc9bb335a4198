/*
 * Message wrapping the CollectBonusResponse it was built with; other code can only read it.
 */
using Slots.Common.Lobby.Model.Bonus;

namespace Slots.Common.Events
{
    public class UserBonusCollectedEvent
    {
        public UserBonusCollectedEvent(CollectBonusResponse response)
        {
            Response = response;
        }

        public CollectBonusResponse Response { get; private set; }
    }
}
