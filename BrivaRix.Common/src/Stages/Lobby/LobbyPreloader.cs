/*
 * Preloads everything the lobby needs before it is shown. PreloadAsync clears machine state, loads
 * feature flags and special assets, and then hands off to the base preloader. The overridden hooks
 * below fill the public response properties and set up the managers from them. LatePreloadAsync
 * reads UserInfo and GamesInfo, so PreloadNetworkStuffAsync must have completed before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers.Contests;
using BrivaRix.Common.Managers.InApp;
using BrivaRix.Common.Managers.Jackpot;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Overlay;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Helpers;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Bonus;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Lobby.Model.InApp;
using Slots.Common.Lobby.Model.UserInfo;
using Slots.Common.Machines;

namespace BrivaRix.Common.Stages.Lobby
{
    public class LobbyPreloader : PreloaderBase
    {
        private readonly GameSession _gameSession;
        private readonly UserSettings _userSettings;
        private readonly RequestFacade _requestFacade;
        private readonly ScreenFactory _screenFactory;
        private readonly SpecialAssetsSwitcher _specialAssetsSwitcher;
        private readonly IMachineManager _machineManager;
        private readonly ISpecialAssetsManager _specialAssetsManager;
        private readonly ContestsManager _contestsManager;
        private readonly InAppManager _inAppManager;
        private readonly FeaturesChecker.FeaturesChecker _featuresChecker;
        private readonly ILoadingOverlayManager _overlayManager;
        private readonly PluginsManager _pluginsManager;
        private readonly LobbyService _lobbyService;
        private readonly BonusService _bonusService;
        private readonly Bonuses.IBonus _dosBonus;
        private readonly JackpotController _jackpotController;

        public LobbyPreloader(TrsController totalRewardController, GameSession gameSession, UserSettings userSettings, LobbyService lobbyService, BonusService bonusService,
            RequestFacade requestFacade, ScreenFactory screenFactory, SpecialAssetsSwitcher specialAssetsSwitcher, IMachineManager machineManager,
            ISpecialAssetsManager specialAssetsManager, ContestsManager contestsManager, InAppManager inAppManager,
            FeaturesChecker.FeaturesChecker featuresChecker, ILoadingOverlayManager overlayManager,
            PluginsManager pluginsManager, Bonuses.MgapBonus mgap, Bonuses.IBonus dosBonus, JackpotController jackpotController)
            :base(featuresChecker, totalRewardController)
        {
            _gameSession = gameSession;
            _userSettings = userSettings;
            _requestFacade = requestFacade;
            _screenFactory = screenFactory;
            _specialAssetsSwitcher = specialAssetsSwitcher;
            _machineManager = machineManager;
            _specialAssetsManager = specialAssetsManager;
            _contestsManager = contestsManager;
            _inAppManager = inAppManager;
            _featuresChecker = featuresChecker;
            _overlayManager = overlayManager;
            _pluginsManager = pluginsManager;
            _lobbyService = lobbyService;
            _bonusService = bonusService;
            _dosBonus = dosBonus;
            _jackpotController = jackpotController;
        }

        /// <summary>
        /// These properties start unset and are filled by PreloadNetworkStuffAsync, except
        /// TopPanelController, which nothing here assigns.
        /// </summary>
        public bool DosRecoveryAvailable { get; set; }
        public GetUserInfoResponse UserInfo { get; set; }
        public GetGamesInfoResponse GamesInfo { get; set; }
		public DailyBonusInfoResponse DailyBonus { get; set; }
		public IReadOnlyCollection<MessageItem> InAppMessages { get; set; }
        public UserBonusesResponse UserBonusesInfo { get; set; }
        public LobbyStage.TopPanelController TopPanelController { get; set; }

		public override async Task PreloadAsync(IViewContext viewContext, IProgress<float> progress)
		{
			// Clears the machine manager up front; LatePreloadAsync initializes it again with the
			// freshly fetched games list and user level.
			_machineManager.Reset();

            // Feature statuses are loaded before the base preload because the hooks below query
            // IsEnabled for machine management, golden room and mystery gift groups.
            await _featuresChecker.LoadFeatureStatuses();
            await _specialAssetsManager.Initialize();
            // Asset switching is attempted only after the special assets manager has finished
            // initializing.
            _specialAssetsSwitcher.TryToSwitchAssets();

            await base.PreloadAsync(viewContext, progress);

            // The jackpot controller is initialized only after the whole base preload has
            // completed.
            _jackpotController.Initialize();
		}

	    protected override async Task LatePreloadAsync(IViewContext viewContext, IProgress<float> progress)
	    {
	        // A countdown of zero or less pre-initializes the daily bonus screen on a thread-pool
	        // thread; a positive value skips it, for example 3600 skips and 0 or -5
	        // pre-initialize.
	        if (UserInfo.userInfo.timeTillNextDailyBonus <= 0)
	            await Task.Run(() => _screenFactory.PreInitDailyBonus());
	        var gameManagementEnabled = _featuresChecker.IsEnabled(FeatureType.MachineManagement);
		    _machineManager.SetMachineManagementEnabled(gameManagementEnabled);
            _machineManager.SetGoldenRoomEnabled(_featuresChecker.IsEnabled(FeatureType.GoldenRoom));
            // Only the first games entry is passed, and First throws InvalidOperationException if
            // the games collection is empty.
            await _machineManager.Initialize(GamesInfo.games.First(), UserInfo.userLevel.level);
		}

        protected override async Task PreloadCPUStuffAsync(IViewContext viewContext, IProgress<float> progress)
        {
            // The overlay manager and screen factory are initialized in that order inside a single
            // thread-pool work item, which Task.WhenAll then awaits.
            var loadTasks = new[]
            {
                Task.Run(() =>
                {
                    _overlayManager.Initialize();
                    _screenFactory.Initialize();
                })
            };

            await Task.WhenAll(loadTasks);
        }

	    protected override async Task PreloadNetworkStuffAsync(IViewContext viewContext, IProgress<float> progress)
	    {
            // Each entry is a factory returning a task boxed to object, so the facade can start
            // each call itself; the results come back in list order.
            var preloadTasks = new List<Func<Task<object>>>
            {
                () => _lobbyService.GetUserInfoAsync().UpCastToObject(),
                () => _lobbyService.GetGamesInfoAsync().UpCastToObject(),
                () => _lobbyService.GetDailyBonusInfoAsync("whell_fortune").UpCastToObject(),
                () => _inAppManager.GetInAppsAsync().UpCastToObject(),
            };
            // new CancellationToken() is the default token, so this wait cannot be cancelled from
            // here.
            var nonCriticalInfos = await _requestFacade.CallAndRepeatWhileFails(preloadTasks, viewContext, new CancellationToken(), false, true);

            // The casts by index depend on the order of preloadTasks above; reordering that list
            // without changing these indices would break the casts.
            UserInfo = (GetUserInfoResponse) nonCriticalInfos[0];
            GamesInfo = (GetGamesInfoResponse) nonCriticalInfos[1];
			DailyBonus = (DailyBonusInfoResponse)nonCriticalInfos[2];
            InAppMessages = (IReadOnlyCollection<MessageItem>) nonCriticalInfos[3];
            DosRecoveryAvailable = await _dosBonus.IsNeedRecovery;
            _inAppManager.UpdateMarketingArea(InAppMessages);
            _pluginsManager.SetGamesInfo(GamesInfo);
            // Half progress is reported once the four core responses and the recovery flag are in.
            progress.Report(0.5f);

            // The user bonuses request is started before the contests update is awaited, so the
            // two run concurrently and the bonus result is awaited afterwards.
            var fbRewardTask = _bonusService.GetUserBonusesAsync();
            await _contestsManager.UpdateAsync();

            // AppException is the exception type passed for mapping to null, so UserBonusesInfo
            // can be null and its readers must allow for that.
            UserBonusesInfo = await fbRewardTask.ReturnNullOnException<UserBonusesResponse, AppException>();
            // Groups B and C make the same call; its task is not awaited, so it neither delays the
            // final progress report nor surfaces its errors here.
            if (_featuresChecker.IsEnabled(FeatureType.MysteryGiftGroupB))
            {
                _bonusService.GetMysteryGiftLevelAsync();
            }
            else if (_featuresChecker.IsEnabled(FeatureType.MysteryGiftGroupC))
            {
                _bonusService.GetMysteryGiftLevelAsync();
            }
            progress.Report(1f);
        }
    }
}
