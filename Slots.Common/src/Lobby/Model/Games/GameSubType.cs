namespace Slots.Common.Lobby.Model.Games
{
    public class GameSubType
    {
        public int gameSubTypeId { get; set; }
        public int gameTypeId { get; set; }
        public bool upcomming { get; set; }
        public int levelTypeId { get; set; }
        public bool maintenanceMode { get; set; }
        public bool featureGame { get; set; }
        public string minAppVersion { get; set; }
        public string maxAppVersion { get; set; }
        public bool readyForUnlockByMoney { get; set; }
        public RoomType roomType { get; set; }
        public bool newGame { get; set; }
        public int roomId { get; set; }

        /// <summary>
        /// The game's place in its room.
        /// </summary>
        public int index { get; set; }

        /// <summary>
        /// True when the game can be played in the free-spin lobby.
        /// </summary>
        public bool IsFreeSpinEnabled { get; set; }
    }
}
