/*
 * Decides when to show the golden room unlocked popup. The unlock level comes from the plugins
 * manager and is compared with the session's current level, all behind the GoldenRoom feature
 * flag. Two private flags carry state between calls. HandleLevelUp marks the popup as pending,
 * HandleBackToLobby shows it if it is still pending, and HandleLobbyOpen resets both flags from
 * the current level. Cancellation while a popup is loading or open is treated as "not shown" and
 * returns false.
 */
namespace BrivaRix.Common.Managers
{
    using System;
    using System.Threading.Tasks;

    using BrivaRix.Common.FeaturesChecker;
    using BrivaRix.Common.Managers.Plugins;
    using BrivaRix.Common.Screens.Popups;
    using BrivaRix.Common.Stages;
    using Slots.Common;

    public class GoldenRoomManager : IGoldenRoomManager
    {
        private readonly ScreenFactory _screenFactory;
        private readonly IStageManager _stageManager;
        private readonly PluginsManager _pluginsManager;
        private readonly GameSession _gameSession;
        private readonly FeaturesChecker _featuresChecker;

        /// <summary>
        /// Set by HandleLevelUp and cleared by a successful show or by HandleLobbyOpen;
        /// HandleBackToLobby reads it to decide whether to show the popup.
        /// </summary>
        private bool _shouldShowPopupInLobby;
        /// <summary>
        /// Once true, HandleLevelUp stops queuing the popup.
        /// </summary>
        private bool _goldenRoomPopupIsShown;

        public GoldenRoomManager(
            ScreenFactory screenFactory,
            IStageManager stageManager,
            PluginsManager pluginsManager,
            GameSession gameSession,
            FeaturesChecker featuresChecker)
        {
            _screenFactory = screenFactory;
            _stageManager = stageManager;
            _pluginsManager = pluginsManager;
            _gameSession = gameSession;
            _featuresChecker = featuresChecker;
        }

        /// <summary>
        /// Returns false when the feature is off, when there is no real stage or screen to host the
        /// modal, or when cancelled; otherwise returns the modal's own result.
        /// </summary>
        public async Task<bool> ShowGoldenRoomPopup()
        {
            if (!_featuresChecker.IsEnabled(FeatureType.GoldenRoom))
            {
                return false;
            }

            try
            {
                var popup = await _screenFactory.GoldenRoomUnlockedPopup();

                // The popup is created before this check, so with a NullStage it is built but
                // never shown. The flags are left untouched in that case, so a pending lobby popup
                // stays pending.
                if (_stageManager.CurrentStage is NullStage || _stageManager.CurrentStage.Screen == null)
                {
                    return false;
                }

                // The flags are set before awaiting the modal, so a cancelled modal still counts
                // as shown.
                _goldenRoomPopupIsShown = true;
                _shouldShowPopupInLobby = false;
                return await _stageManager.CurrentStage.Screen.ShowModal(popup);
            }
            catch (OperationCanceledException)
            {
            }

            return false;
        }

        /// <summary>
        /// Fires only on the exact level that unlocks the room. With an unlock level of 10,
        /// reaching level 10 shows the popup, but level 12 does not, even though GoldenRoomUnlocked
        /// is true there.
        /// </summary>
        public async Task<bool> ShowGoldenRoomPopupOnLevelUp()
        {
            var level = _pluginsManager.GetGoldenRoomLevel();

            if (level > 0 && level == _gameSession.CurrentLevel)
            {
                try
                {
                    var result = await ShowGoldenRoomPopup();
                    if (result)
                    {
                        return true;
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// A level of 0 or less means no unlock level is set, so the room is locked. With an unlock
        /// level of 10, the room is unlocked from level 10 upward.
        /// </summary>
        public bool GoldenRoomUnlocked
        {
            get
            {
                if (!_featuresChecker.IsEnabled(FeatureType.GoldenRoom))
                {
                    return false;
                }

                var level = _pluginsManager.GetGoldenRoomLevel();
                return level > 0 && level <= _gameSession.CurrentLevel;
            }
        }

        public void HandleLevelUp()
        {
            if (!_goldenRoomPopupIsShown && GoldenRoomUnlocked)
            {
                _shouldShowPopupInLobby = true;
            }
        }

        public void HandleLobbyOpen()
        {
            _shouldShowPopupInLobby = false;
            // Unlike GoldenRoomUnlocked, this check has no feature flag and no level > 0 guard.
            // Reaching the lobby at or past the unlock level suppresses any later lobby popup from
            // HandleLevelUp.
            _goldenRoomPopupIsShown = _pluginsManager.GetGoldenRoomLevel() <= _gameSession.CurrentLevel;
        }

        public async Task<bool> HandleBackToLobby()
        {
            try
            {
                if (_shouldShowPopupInLobby)
                {
                    return await ShowGoldenRoomPopup();
                }
            }
            catch (OperationCanceledException)
            {
            }

            return false;
        }
    }
}
