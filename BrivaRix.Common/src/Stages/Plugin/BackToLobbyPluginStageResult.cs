/*
 * Carries where the player returns in the lobby after a plugin stage, with scroll position, target
 * room and room id; the room defaults to Games.
 */
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Games;
using BrivaRix.Common.Stages.Lobby;
using Slots.Common.Analytics;

namespace BrivaRix.Common.Stages.Plugin
{
    class BackToLobbyPluginStageResult : StageResultBase
    {
        public LobbyScrollLocation Scroll { get; set;}
        public RoomName RoomName { get; set; }
        public int RoomIdForGame { get; set; }

        public BackToLobbyPluginStageResult() {
            RoomName = RoomName.Games;
        }
    }
}
