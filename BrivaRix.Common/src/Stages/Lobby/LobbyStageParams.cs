/*
 * Bundles the lobby's opening data into one object: the user info, daily bonus and bonuses
 * responses, in-app messages, the new and returning player flags, a reward amount, the scroll
 * location, a recovery flag and the room to open. Each property is set by the constructor and has
 * a private setter, so outside code can only read it.
 */
using System.Collections.Generic;
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.InApp;
using Slots.Common.Lobby.Model.UserInfo;

namespace BrivaRix.Common.Stages.Lobby
{
    /// <summary>
    /// What the lobby opens with: the data the preloader fetched, or the session's data on the way
    /// back from a game.
    /// </summary>
    public class LobbyStageParams : StageParamsBase
    {
        /// <summary>
        /// The last two parameters are optional: a caller that omits them gets room id 0 and the
        /// free spin chooser left closed.
        /// </summary>
        public LobbyStageParams(GetUserInfoResponse userInfo, DailyBonusInfoResponse dailyBonus, UserBonusesResponse userBonuses,
            IReadOnlyCollection<MessageItem> inAppMessages, bool isNewUser, bool isReturningUser, long facebookReward,
            LobbyScrollLocation scroll, bool dosRecoveryAvailable, RoomName roomName, int roomId = 0, bool openFreeSpinChooser = false)
        {
            UserInfo = userInfo;
            DailyBonus = dailyBonus;
            UserBonuses = userBonuses;
            // The collection is kept as the reference passed in, so the lobby sees whatever that
            // collection holds when it reads it.
            InAppMessages = inAppMessages;
            IsNewUser = isNewUser;
            IsReturningUser = isReturningUser;
            FacebookReward = facebookReward;
            Scroll = scroll;
            DosRecoveryAvailable = dosRecoveryAvailable;
            RoomName = roomName;
            RoomId = roomId;
            OpenFreeSpinChooser = openFreeSpinChooser;
        }

        public GetUserInfoResponse UserInfo { get; private set; }
        public DailyBonusInfoResponse DailyBonus { get; private set; }
        public UserBonusesResponse UserBonuses { get; private set; }
        public IReadOnlyCollection<MessageItem> InAppMessages { get; private set; }
        public bool IsNewUser { get; private set; }
        public bool IsReturningUser { get; private set; }
        public long FacebookReward { get; private set; }
        public LobbyScrollLocation Scroll { get; private set; }
        public bool DosRecoveryAvailable { get; private set; }
        public RoomName RoomName { get; private set; }
        public int RoomId { get; private set; }
        public bool OpenFreeSpinChooser { get; private set; }
    }
}
