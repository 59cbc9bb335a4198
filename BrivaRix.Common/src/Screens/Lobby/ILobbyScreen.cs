/*
 * Declares the lobby screen and its room navigation, where both entering and exiting use
 * transitions unless false is passed. Game icon clicks and long taps report a sub-type id and an
 * icon location. The screen also handles per-game download state and progress, contest list
 * updates, a featured machine slot and a read-write scroll offset. Every download method has a
 * single-id and an id-array overload. Mode changes are reported with two LobbyMode values.
 */
using BrivaRix.Common.Managers.Jackpot;
using BrivaRix.Common.Managers.Rooms;

using Evtero;
using Evtero.Scene;

using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Contests.Response;
using Slots.Common.Navigation;

using System;
using System.Collections.Generic;

namespace BrivaRix.Common.Screens.Lobby
{
    /// <summary>
    /// Default is the zero value and also the default argument of Init.
    /// </summary>
    public enum LobbyMode
    {
        Default,
        FreeSpin
    }

    public interface ILobbyScreen : IScreen
    {
        void AddDownloadIcon(SceneObject icon, bool bigIcon = false);

        void AddDownloadIconOverlay(int gameSubTypeId);

        void AddDownloadIconOverlay(int[] gameSubTypeIds);

        void BlinkContestButton(bool blinking);

        void ClearContests();

        /// <summary>
        /// level is the player level at which the golden room unlocks.
        /// </summary>
        void DisplayLevelLimitationForGoldenRoom(int level);

        void EnterToRoom(RoomName roomName, bool usingTransitions = true);

        void ExitFromRoom(bool usingTransitions = true);

        bool FeaturedMachineSupported { get; }

        void FinishDownloading(int gameSubTypeId);

        void FinishDownloading(int[] gameSubTypeIds);

        event Action<int, GameIconLocation> GameClicked;

        event Action<int, GameIconLocation> GameLongTap;

        event Action GoldenRoomClicked;

        event Action ExtraRoomClicked;

        void GoToFreeSpinsState();

        /// <summary>
        /// Both arguments are optional: an empty marketing area type and Default mode.
        /// </summary>
        void Init(string marketingAreaType = "", LobbyMode lobbyMode = LobbyMode.Default);

        RoomName CurrentRoom { get; }

        SceneObject MarketingAreaHolder { get; }

        LobbyMode Mode { get; }

        event Action<LobbyMode, LobbyMode> ModeChanged;

        /// <summary>
        /// With several subscribers, invoking this Func&lt;bool&gt; event yields only the last
        /// handler's result, so one subscriber should decide.
        /// </summary>
        event Func<bool> OnBackRequested;

        void RemoveDownloadIconOverlay(int gameSubTypeId);

        void RemoveDownloadIconOverlay(int[] gameSubTypeIds);

        void Reset();

        /// <summary>
        /// Read-write float, so callers can both save and restore the lobby scroll position.
        /// </summary>
        float ScrollOffset { get; set; }

        void ScrollToContests(bool withAnimation);

        void SctollToGames();

        void SetFeaturedMachine(SpriteSceneObject sprite);

        /// <summary>
        /// Progress is set per game sub-type id. Its range is whatever the implementer and callers
        /// agree on.
        /// </summary>
        void SetProgress(int gameSubTypeId, float progress);

        void StartDownloading(int gameSubTypeId);

        void StartDownloading(int[] gameSubTypeIds);

        void Update(GameTime time);

        /// <summary>
        /// isStandalone travels with the contest list, so the same list can render differently per
        /// login mode.
        /// </summary>
        void UpdateContests(List<ContestUserListDto> contests, bool isStandalone);

        /// <summary>
        /// Encapsulates navigation inside lobby.
        /// </summary>
        IRoomsManager RoomsManager { get; set; }

        JackpotIconsStickerController JackpotIconsStickerController { get; set; }
    }

}
