/*
 * Message wrapping a UserBonusesResponse, set by the constructor and read-only outside the class.
 */
using Slots.Common.Lobby.Model.Bonus;

namespace Slots.Common.Events
{
    public class UserBonusesLoadedEvent
    {
        public UserBonusesLoadedEvent(UserBonusesResponse response)
        {
            Response = response;
        }

        public UserBonusesResponse Response { get; private set; }
    }
}
