/*
 * Base for plugin game stages: it holds the services a game screen shares and runs everything that
 * follows a player level change. OnLevelChanged queues OnLevelChangedInternal on the global
 * BlockingActionQueue at low priority. That method shows the level-up substage, may ask for a
 * rating at level 8, and checks for a machine unlocked by the new level. It then checks the golden
 * room popup and finally the mystery gift. The Awaiter passed in is released by
 * OnLevelChangedInternal's finally block or by the queue's cancel callback. Its Result is set to
 * true when an unlocked game ends the stage and to false on cancel.
 */
using System;
using System.Threading.Tasks;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages.Lobby;
using BrivaRix.Common.Stages.MysteryGift;
using BrivaRix.Common.Stages.Panels;
using Evtero;
using Evtero.Content;
using Plugin;
using Plugin.Common;
using ReelsEngine;
using Slots.Common;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.DeviceInfo;
using Slots.Common.Helpers;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Lobby.Model.UserInfo;
using Slots.Common.Machines;
using Slots.Common.Navigation;
using Slots.Common.Network;
using Slots.Common.Plugin.Model;

namespace BrivaRix.Common.Stages.Plugin
{
    public abstract class BasePluginStage<T> : GameStageBase<T> where T : StageParamsBase
    {
        protected readonly IEventAggregator _eventAggregator;
        protected readonly IStageManager _stageManager;
        protected readonly IContentManager CommonContentManager;
        protected readonly NavigationStackService _navigationStackService;
        protected readonly LobbyService _lobbyService;
        protected readonly SocialNetworkRewardController _socialNetworkRewardController;
        protected readonly IComponentManager _componentManager;
        protected readonly TrsController _totalRewardController;
        protected readonly GameSession GameSession;
        protected readonly FeaturesChecker.FeaturesChecker _featuresChecker;
        protected readonly ApplicationEventsAggregator _applicationEventsAggregator;
        protected readonly ViewContextImpl _screen;
        protected readonly PluginRequestFacade _pluginRequestFacade;
        protected readonly UserSettings _userSettings;
        protected readonly BonusService _bonusService;
        protected TopPanelControllerBase _topPanelController;
        protected readonly GoldenRoomManager _goldenRoomManager;
        /// <summary>
        /// Not assigned in this class; Dispose treats it as possibly null through DisposeIfNotNull.
        /// </summary>
        protected PluginContestsController _contestController;
        private MysteryGiftCallWrapper _mysteryGiftCallWrapper;
        private ISocialService _socialService;

        protected static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof(BasePluginStage<T>).Name);

        protected BasePluginStage(
            TrsController totalRewardController,
            GameSession gameSession,
            IComponentManager componentManager,
            SocialNetworkRewardController socialNetworkRewardController,
            IEventAggregator eventAggregator,
            IStageManager stageManager,
            IContentManager commonContentManager,
            NavigationStackService navigationStackService,
            LobbyService lobbyService,
            FeaturesChecker.FeaturesChecker featuresChecker,
            ApplicationEventsAggregator applicationEventsAggregator,
            StageFactory stageFactory,
            ScreenFactory screenFactory,
            AuthenticationFlowFacade authenticationFlowFacade,
            BrivaRix.Common.Managers.SocialSharing.SocialSharingService socialSharingService,
            PluginsManager pluginsManager,
            IPluginFactory pluginsFactory,
            IMachineManager machineManager,
            IApplicationMarketplace applicationMarketplace,
            UserSettings userSettings,
            RequestFacade requestFacade,
            ViewContextImpl slotScreen,
            BonusService bonusService,
            GoldenRoomManager goldenRoomManager,
            IMachineUnlockManager machineUnlockedManager,
            ISocialService socialService)
            : base(stageFactory, screenFactory, authenticationFlowFacade, socialSharingService, pluginsManager, pluginsFactory, machineManager, applicationMarketplace, requestFacade, machineUnlockedManager)
        {
            GameSession = gameSession;
            _totalRewardController = totalRewardController;
            _userSettings = userSettings;
            _componentManager = componentManager;
            _socialNetworkRewardController = socialNetworkRewardController;
            _eventAggregator = eventAggregator;
            _stageManager = stageManager;
            CommonContentManager = commonContentManager;
            _navigationStackService = navigationStackService;
            _lobbyService = lobbyService;
            _featuresChecker = featuresChecker;
            _applicationEventsAggregator = applicationEventsAggregator;
            _screen = slotScreen;
            _bonusService = bonusService;
            // Request calls made through this facade use this stage's screen; it is created here,
            // so Dispose disposes it.
            _pluginRequestFacade = new PluginRequestFacade(requestFacade, _screen);
            _goldenRoomManager = goldenRoomManager;
            _socialService = socialService;

            // The base constructor has already run, so _screenFactory and StageFactory are set
            // here. The callback lets the wrapper leave to the lobby by completing this stage, and
            // it shares the stage's CancellationToken.
            _mysteryGiftCallWrapper = new MysteryGiftCallWrapper(_componentManager, GameSession, _screenFactory, StageFactory, this, () => CompleteStage(new BackToLobbyPluginStageResult()), _featuresChecker, CancellationToken);
        }

        /// <summary>
        /// Owned helpers are disposed only when disposing is true, after the base class. The
        /// mystery gift wrapper is disposed in OnUnload instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposing)
            {
                return;
            }

            _contestController.DisposeIfNotNull();

            _pluginRequestFacade.DisposeIfNotNull();
        }


        public override IViewContext Screen
        {
            get { return _screen; }
        }

        /// <summary>
        /// Later and ShouldResendRateUsResult = true are written before the popup. If the flow is
        /// cancelled midway, the settings still record an unsent result. After the popup, the
        /// player's choice is stored and sent with repeated retries. Only a successful send clears
        /// the resend flag and resets the action to Later. On an AppException the chosen action and
        /// the flag stay saved. RateNow opens the store page whether or not the server call
        /// succeeded. Cancellation at any step is swallowed, leaving whatever settings were already
        /// written.
        /// </summary>
        protected async Task ShowRateUs()
        {
            try
            {
                _userSettings.RateUsRateAction = RateAction.Later;
                _userSettings.ShouldResendRateUsResult = true;

                var popup = await _screenFactory.CallToRatePopup.WithCancellation(CancellationToken);
                var result = await Screen.ShowModal(popup);

                var action = ConvertTo(result);
                _userSettings.RateUsRateAction = action;

                try
                {
                    await _requestFacade.CallAndRepeatWhileFails(() => _lobbyService.RateAppAsync(action), Screen, CancellationToken, true, true);
                    _userSettings.ShouldResendRateUsResult = false;
                    _userSettings.RateUsRateAction = RateAction.Later;
                }
                catch (Core.AppException ex)
                {
                    Log.Error("Rate us server call FAIL", ex);
                }

                if (result == CallToRatePopupResult.RateNow)
                {
                    _applicationMarketplace.OpenRatePage();
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Maps popup results one to one. Any other value throws NotSupportedException, which
        /// ShowRateUs does not catch.
        /// </summary>
        private RateAction ConvertTo(CallToRatePopupResult result)
        {
            switch (result)
            {
                case CallToRatePopupResult.Later:
                    return RateAction.Later;
                case CallToRatePopupResult.No:
                    return RateAction.No;
                case CallToRatePopupResult.RateNow:
                    return RateAction.RateNow;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The steps run in a fixed order, and any step that completes the stage returns early. The
        /// early IsCompleted return still passes through finally, so the awaiter is always released
        /// here.
        /// </summary>
        private async Task OnLevelChangedInternal(Awaiter<bool> awaiter, LevelChangedEventArgs args)
        {
            try
            {
                if (IsCompleted)
                {
                    return;
                }

                // CheckLevel runs before any popup, so the wrapper sees the new level before the
                // later CheckForRunMysteryGift.
                _mysteryGiftCallWrapper.CheckLevel();
                await _applicationEventsAggregator.RaiseEvent(ApplicationEventType.BeforeLevelUpPopup);

                var levelRewards = args.LevelRewards;
                var rateStatus = args.RateStatus;

                var userInfo = await ShowLevelUpPopup(levelRewards);
                // Null means the player relogged into the social network while sharing; no further
                // popups are shown.
                if (userInfo == null)
                {
                    return;
                }

                // The rate prompt fires only on reaching level 8, and only if the server reported
                // it was never shown.
                if (userInfo.userLevel.level == 8 && rateStatus == RateStatus.NotShowedRateUs)
                {
                    await ShowRateUs();
                }

                _goldenRoomManager.HandleLevelUp();
                var isNewGameUnlockedForLevel = await ShowNewGameUnlockedForLevel(GameSession);
                // ShowNewGameUnlockedForLevel has already completed the stage toward the unlocked
                // game, so the caller is told through Result = true.
                if (isNewGameUnlockedForLevel)
                {
                    awaiter.Result = true;
                    return;
                }

                var isGoldenRoomPopuped = await _goldenRoomManager.ShowGoldenRoomPopupOnLevelUp();
                if (isGoldenRoomPopuped)
                {
                    // A pending mystery box level above the current level is cleared before
                    // leaving for the golden room. Example: CurrentLevel 10 with LevelMysteryBox
                    // 12 resets it to 0, while LevelMysteryBox 10 is kept.
                    if (GameSession.CurrentLevel < _mysteryGiftCallWrapper.LevelMysteryBox)
                    {
                        _mysteryGiftCallWrapper.LevelMysteryBox = 0;
                    }

                    CompleteStage(new BackToLobbyPluginStageResult { RoomName = RoomName.GoldenRoom });
                    return;
                }

                // Reached only when no popup ended the stage.
                await _mysteryGiftCallWrapper.CheckForRunMysteryGift();
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                awaiter.Release();
            }
        }

        /// <summary>
        /// The command's Result callback completes setCompleteSource; TrySetResult tolerates
        /// repeated calls. On Cancel it also releases the awaiter with false, because
        /// OnLevelChangedInternal may never run. AfterLevelUpPopup is raised only after the queued
        /// command reports its status.
        /// </summary>
        protected async void OnLevelChanged(Awaiter<bool> awaiter, LevelChangedEventArgs args)
        {
            var setCompleteSource = new TaskCompletionSource<bool>();
            var action = new Action<CompletedStatus>(status =>
            {
                setCompleteSource.TrySetResult(true);
                if (status == CompletedStatus.Cancel)
                {
                    awaiter.Result = false;
                    awaiter.Release();
                }
            });
            BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(async () =>
            {
                await OnLevelChangedInternal(awaiter, args);
            }, BlockingActionCommandType.BasePluginStage_OnLevelChanged,
                () => IsCompleted, BlockingActionPriorityType.Low) {Result = action});
            await setCompleteSource.Task;

            await _applicationEventsAggregator.RaiseEvent(ApplicationEventType.AfterLevelUpPopup);
        }

        /// <summary>
        /// The substage gets fresh event args with only the rewards and RateStatus.None, since the
        /// caller handles the rate prompt itself. Shared and Canceled sharing results both fall
        /// through to return the user info; only a relogin returns null.
        /// </summary>
        private async Task<GetUserInfoResponse> ShowLevelUpPopup(LevelRewards levelRewards)
        {
            var levelUpBonus = StageFactory.LevelUpSubStage();
            var levelUpResult = await ShowSubStage(levelUpBonus, new LevelUpStageParams(new LevelChangedEventArgs(levelRewards, RateStatus.None), _pluginRequestFacade));
            if (levelUpResult.IsNeedSharing)
            {
                var sharingResult = await TryShare(new BrivaRix.Common.Managers.SocialSharing.LevelUpSharing(levelUpResult.UserInfo.userLevel.level));
                if (sharingResult == BonusSharingResult.ReloginedToSocialNetwork)
                {
                    return null;
                }
            }

            return levelUpResult.UserInfo;
        }

        /// <summary>
        /// Runs the same two mystery gift steps as the end of the level-up flow, for subclasses to
        /// call.
        /// </summary>
        protected async Task CheckForRunMysteryGift()
        {
            _mysteryGiftCallWrapper.CheckLevel();
            await _mysteryGiftCallWrapper.CheckForRunMysteryGift();
        }

        protected override void OnUnload()
        {
            _mysteryGiftCallWrapper.DisposeIfNotNull();
        }

        /// <summary>
        /// Forwards each spin press to the contest controller.
        /// </summary>
        protected void OnSpinPressed()
        {
            _contestController.OnSpin();
        }

        /// <summary>
        /// Closes the notification by disposing the whole mystery gift wrapper.
        /// </summary>
        protected void CloseMysteryBoxNotification()
        {
            _mysteryGiftCallWrapper.Dispose();
        }
    }
}
