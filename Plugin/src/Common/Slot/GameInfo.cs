/*
 * Holds a game's type id and subtype id; both can be changed after construction.
 */
namespace Plugin.Common.Slot {
    public class GameInfo {
        public GameInfo(int gameTypeId, int gameSubTypeId) {
            this.gameTypeId = gameTypeId;
            this.gameSubTypeId = gameSubTypeId;
        }

        public int gameTypeId { get; set; }
        public int gameSubTypeId { get; set; }
    }

}
