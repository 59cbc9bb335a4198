/*
 * Drives the jackpot panel inside a slot game's top panel from aggregator events. The constructor
 * registers for events, and Initialize stores the top panel and machine id. If the jackpot feature
 * is ready, Initialize creates the panel through the screen factory, attaches it and subscribes to
 * ticker and button events; otherwise a later PackageReady for the feature file runs the same
 * setup. _currentState records visibility, so a refresh only toggles the panel when needed, bonus
 * games hide it, and the end of a bonus restores it. Bet changes mark each jackpot entry active
 * when the total bet reaches its eligibility bet, and Dispose drops every subscription.
 */
using System;
using System.Threading.Tasks;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Jackpot;
using BrivaRix.Common.Stages;
using Plugin.Common.Slot.Events;
using Slots.Common;
using Slots.Common.Events.Jackpot;
using Slots.Common.Events.RemoteAssets;

namespace BrivaRix.Common.Managers.Jackpot
{
    public class JackpotTopPanelController :
        IListener<SlotEvents.OnBonus>,
        IListener<SlotEvents.BonusFinished>,
        IListener<BetEvents.BetAndLinesChanged>,
        IListener<BetEvents.BetChanged>,
        IListener<PackageReady>,
        IListener<JackpotTokenChangedEvent>,
        IDisposable
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly JackpotController _jackpotController;
        private readonly IScreenFactory _screenFactory;
        private readonly GameSession _gameSession;
        private readonly IStageManager _stageManager;

        /// <summary>
        /// Set by Initialize; the bonus handlers use it directly, so Initialize must run before
        /// those events arrive.
        /// </summary>
        private TopPanel _topPanel;
        private int _gameSubTypeId;
        /// <summary>
        /// Starts as the enum default and is set to Invisible when the panel is created;
        /// InvisibleInBonusGame marks a hide caused by a bonus.
        /// </summary>
        private JackpotPanelState _currentState;
        private JackpotTopPanel _jackpotTopPanel;

        /// <summary>
        /// Evaluated on every read, so it follows the data provider and feature readiness at that
        /// moment.
        /// </summary>
        private bool IsJackpotAvailible =>
            _jackpotController.JackpotDataProvider.IsMachineWithJackpot(_gameSubTypeId) &&
            _jackpotController.FeatureEnabledAndReady();

        public JackpotTopPanelController(JackpotController jackpotController, IEventAggregator eventAggregator, IScreenFactory screenFactory, GameSession gameSession, IStageManager stageManager)
        {
            _jackpotController = jackpotController;
            _eventAggregator = eventAggregator;
            _screenFactory = screenFactory;
            _gameSession = gameSession;
            _stageManager = stageManager;
            // Registration happens before Initialize, so handlers that touch the panel first check
            // it exists.
            _eventAggregator.AddListener(this);
        }

        public void Dispose()
        {
            _eventAggregator.RemoveListener(this);
            // Removing a handler that was never added is a no-op for C# events, so this is valid
            // even if setup never ran.
            _jackpotController.JackpotTickerController.TickerUpdated -= UpdateJackpotInfo;
            if (_jackpotTopPanel != null)
            {
                _jackpotTopPanel.OnHideBtnPressed -= OnHideBtnPressed;
                _jackpotTopPanel.OnShowBtnPressed -= OnShowBtnPressed;
                _jackpotTopPanel.OnInfoBtnPressed -= OnInfoBtnPressed;
            }
        }

        /// <summary>
        /// As async void, the caller cannot await setup or observe its exceptions.
        /// </summary>
        public async void Initialize(TopPanel topPanel, int gameSubTypeId)
        {
            _gameSubTypeId = gameSubTypeId;
            _topPanel = topPanel;
            // When the feature is not ready yet, panel creation waits for the matching
            // PackageReady event.
            if (!_jackpotController.FeatureEnabledAndReady())
            {
                return;
            }

            await InitializeInternal();
        }

        private async Task InitializeInternal()
        {
            _jackpotTopPanel = await _screenFactory.JackpotTopPanel();
            // Starting at Invisible makes the first UpdateJackpotPanel run the full show or hide
            // path.
            _currentState = JackpotPanelState.Invisible;
            _topPanel.AddJackpotTopPanel(_jackpotTopPanel.SceneObject, _jackpotTopPanel.ShowButton);
            _jackpotController.JackpotTickerController.TickerUpdated += UpdateJackpotInfo;
            _jackpotTopPanel.OnHideBtnPressed += OnHideBtnPressed;
            _jackpotTopPanel.OnShowBtnPressed += OnShowBtnPressed;
            _jackpotTopPanel.OnInfoBtnPressed += OnInfoBtnPressed;
            UpdateJackpotPanel();
        }

        private async void OnInfoBtnPressed()
        {
            JackpotInfoPopup popup = await _screenFactory.JackpotInfoScreen();
            await _stageManager.CurrentStage.Screen.ShowModal(popup);
        }

        private void OnHideBtnPressed()
        {
            _topPanel.JackpotTopPanelAnimationHide();
        }

        private void OnShowBtnPressed()
        {
            _topPanel.JackpotTopPanelAnimationShow();
        }

        private void UpdateJackpotPanel()
        {
            // Visibility is settled first, and jackpot info is pushed only when the jackpot is
            // available.
            ChengeVisibility();
            if (!IsJackpotAvailible)
            {
                return;
            }

            UpdateJackpotInfo();
        }

        private void ChengeVisibility()
        {
            // Traced cases: available and Visible returns; available and Invisible or
            // InvisibleInBonusGame shows the panel with animation; unavailable always hides it.
            if (IsJackpotAvailible && _currentState != JackpotPanelState.Invisible)
            {
                return;
            }

            _topPanel.JackpotTopPanelChangeVilibility(IsJackpotAvailible);
            if (IsJackpotAvailible)
            {
                _topPanel.JackpotTopPanelAnimationShow();
                _currentState = JackpotPanelState.Visible;
            }
            else
            {
                _topPanel.JackpotTopPanelAnimationHide();
                _currentState = JackpotPanelState.Invisible;
            }
        }

        private void UpdateJackpotInfo()
        {
            if (_jackpotTopPanel == null)
            {
                return;
            }

            // Sends the machine's pools and the eligibility bets for the player's current level.
            _jackpotTopPanel.UpdateJackpotInfo(
                _jackpotController.JackpotDataProvider.GetJackpotPoolsByMachineId(_gameSubTypeId),
                _jackpotController.JackpotDataProvider.GetEligibilityBetsByMachineAndLevel(_gameSubTypeId, _gameSession.UserLevel.level));
        }

        private void UpdateAvalibilityJackpot(long currentBet)
        {
            if (_jackpotTopPanel == null)
            {
                return;
            }

            // Example: with eligibility values 100 and 500 and a bet of 300, the first key becomes
            // active and the second stays inactive.
            foreach (var elegibilityBet in _jackpotController.JackpotDataProvider.GetEligibilityBetsByMachineAndLevel(_gameSubTypeId, _gameSession.UserLevel.level))
            {
                _jackpotTopPanel.UpdateJackpotState(elegibilityBet.Key, currentBet >= elegibilityBet.Value);
            }
        }

        public void Handle(SlotEvents.OnBonus message)
        {
            // Hides immediately and marks the hide as bonus-caused, so BonusFinished can restore
            // it.
            _topPanel.JackpotTopPanelChangeVilibility(false);
            _currentState = JackpotPanelState.InvisibleInBonusGame;
        }

        public void Handle(SlotEvents.BonusFinished message)
        {
            // When the jackpot is unavailable, the state returns to Invisible, which
            // ChengeVisibility treats as a state that needs a refresh.
            if (IsJackpotAvailible)
            {
                _topPanel.JackpotTopPanelChangeVilibility(true);
                _currentState = JackpotPanelState.Visible;
            }
            else
            {
                _currentState = JackpotPanelState.Invisible;
            }
        }

        public void Handle(BetEvents.BetAndLinesChanged message)
        {
            // The total bet is what is compared with each eligibility value.
            UpdateAvalibilityJackpot(message.TotalBet);
        }

        public void Handle(BetEvents.BetChanged message)
        {
            UpdateAvalibilityJackpot(message.TotalBet);
        }

        public async void Handle(PackageReady message)
        {
            // Packages for other files are ignored.
            if (message.Package.FileName == _jackpotController.FEATURE_FILE_NAME)
            {
                // The first ready package creates the panel when Initialize returned early; later
                // ones only refresh visibility and info.
                if (_jackpotTopPanel == null)
                {
                    await InitializeInternal();
                }
                else
                {
                    UpdateJackpotPanel();
                }
            }
        }

        public void Handle(JackpotTokenChangedEvent message)
        {
            if (_jackpotTopPanel == null)
            {
                return;
            }

            // The fire effect follows token validity and is skipped until the panel exists.
            if (message.IsTokenValid)
            {
                _jackpotTopPanel.ShowFire();
            }
            else
            {
                _jackpotTopPanel.HideFire();
            }
        }
    }
}
