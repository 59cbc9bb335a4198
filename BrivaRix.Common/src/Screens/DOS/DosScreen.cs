/*
 * Runs a card round screen with red and black buttons. It finds scene objects and animation
 * states, fills money, percentage, time and status-point labels from an IDosDataProvider, and
 * turns button clicks and finished animations into awaitable tasks. Setup goes in this order:
 * InitializeComponents and OnInitialized find objects and states, Initialize takes a provider, and
 * Subscribe wires clicks and state enter actions to the screen's events. ShowCardAnimated, the
 * To...State methods and the Wait methods await events that fire only once Subscribe has attached
 * them. Most label text is keyed to the provider's CurrentRound, while the round panel keeps its
 * own counter, which ContinueGame advances.
 */
using System;
using System.Threading.Tasks;
using Evtero;
using BrivaRix.Common.Stages;
using BrivaRix.Common.Stages.DOS.Enums;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using Evtero.SceneV2.Widgets;
using Plugin;
using BrivaRix.Common.Screens.Popups;
using System.Collections.Generic;
using Slots.Common.Utils;

namespace BrivaRix.Common.Screens.DOS
{
    /// <summary>
    /// The two constants join to the resource path "DOS/scene.object", which the second argument of
    /// the attribute loads with a shared content manager.
    /// </summary>
    [SceneResource(SCENE_FOLDER + "/" + SCENE_NAME, ScreenConstructor.SharedCM)]
    public class DosScreen : Screen, IDisposableExt
    {
        /// <summary>
        /// Dispose sets _isDisposed before raising this event, so a handler that reads IsDisposed
        /// already sees true.
        /// </summary>
        public event Action Disposing = () => { };

        #region resource name
        /// <summary>
        /// Null until Initialize runs. Every indicator update and both panels read from it, so none
        /// of them may be called before Initialize.
        /// </summary>
        private IDosDataProvider _dosDataProvider;
        /// <summary>
        /// Built in Initialize from ContentManager and _sceneBuilder. The history panel gets the
        /// same instance, so both load through one helper.
        /// </summary>
        private DosResourceHelper _dosLoader;

        private const string SCENE_FOLDER = "DOS";
        private const string SCENE_NAME = ("scene.object");

        /// <summary>
        /// Event ids for the cardStates machine. CARD_HOLDER_SHOW, CARD_HOLDER_HIDE and
        /// CARD_HOLDER_HISTORY are also looked up as state ids in OnInitialized, so each string
        /// must name both an event and a state in the scene exactly as written.
        /// </summary>
        private const string CARD_HOLDER_VISIBLE = "card_visible";
        private const string CARD_HOLDER_SHOW = "card_show";
        private const string CARD_HOLDER_HIDE = "card_hide";
        private const string CARD_HOLDER_HISTORY = "card_move_to_hisory";
        private const string CARD_HOLDER_DISABLED = "disabled";

        /// <summary>
        /// State ids of the loaded card object. CardVisible posts one of them, with CARD_SHIRT as
        /// its default, and ContinueGame later reads the active one back as the card to send to
        /// history.
        /// </summary>
        private const string CARD_SHIRT = "flippedCard";
        private const string CARD_DIAMONDS = "diamondsCard";
        private const string CARD_SPADES = "spadesCard";
        private const string CARD_HEARTS = "heartsCard";
        private const string CARD_CLUBS = "clubsCard";
        private const string CARD_DISABLED = "disabledCard";

        private const string COINS_REWARD = "get_original_win";
        private const string DOUBLEXP_REWARD = "double_xp";
        private const string COMPLETE_REWARD = "win_streak";

        /// <summary>
        /// Event and state ids on the root, messages and card-fly machines. Several of them serve
        /// both as PostEvent arguments and as FindStateById keys.
        /// </summary>
        private const string GAME_HIDE = "game_hide";
        private const string TABLE_SHOW = "table_show";
        private const string HISTORY_APPEAR = "history_appear";
        private const string HISTORY_CHANGE = "history_change";
        private const string FLIGHT = "flight";
        private const string WIN_MESSAGE = "win_animation";
        private const string RECOVERY_MESSAGE = "recovery_flow";
        private const string LOSE_MESSAGE = "lose_animation";
        private const string SHOW_VANISHING = "show_vanishing";


        /// <summary>
        /// Prefixes for the button captions. The price is appended by double.ToString, so a price
        /// of 2.5 shows as "UNDO FOR $2.5" in the current culture's number format.
        /// </summary>
        private const string UNDO_TEXT = "UNDO FOR $";
        private const string RECLAIM_TEXT = "RECLAIM FOR $";

        /// <summary>
        /// State names that ConvetMinutesForDoubleXp picks and UpdateLoseXpIndicators posts to the
        /// xpTimeVariants machine.
        /// </summary>
        private const string TIME_MINUTE = "minute";
        private const string TIME_MINUTES = "minutes";
        private const string TIME_HOUR = "hour";
        private const string TIME_HOURS = "hours";

        /// <summary>
        /// Number of history holders. OnInitialized looks up historyHolder0 through historyHolder3
        /// with it.
        /// </summary>
        private const int MAX_HISTORY_COUNT = 4;

        /// <summary>
        /// Set in OnInitialized. The states whose EnterAction.Done is hooked in Subscribe are what
        /// raise the completion events that the Wait methods await.
        /// </summary>
        private AbstractState _tableShowState;
        private AbstractState _gameHideState;
        private AbstractState _vanishingState;
        private AbstractState _cardShowState;
        private AbstractState _cardHideState;
        private AbstractState _cardHistoryState;
        private AbstractState _flyState;
        private AbstractState _historyChangeState;
        private AbstractState _onButtonAwayState;
        private AbstractState _tableHideMarkerState;
        private AbstractState _vanishingHideMarker;
        private AbstractState _winMessageState;
        private AbstractState _loseMessageState;
        #endregion

        /// <summary>
        /// Loaded from "card.object" and placed under _card. Its first active state id names the
        /// face currently shown.
        /// </summary>
        private SceneObject _cardObject;
        /// <summary>
        /// Created in InitializeRoundPanel with every round's win. ContinueGame advances its
        /// CurrentRound and Update forwards to it.
        /// </summary>
        private RoundPanel _roundPanel;
        /// <summary>
        /// Gets the four holders and the provider. ContinueGame awaits it to move the shown card
        /// into history.
        /// </summary>
        private DosHistoryPanel _historyPanel;

        /// <summary>
        /// Holders in index order 0 to 3, filled in OnInitialized before Initialize hands the list
        /// to the history panel.
        /// </summary>
        private List<SceneObject> _cardHistoryHolderList = new List<SceneObject>();
        private List<SceneObject> _historyCardsList = new List<SceneObject>();
        /// <summary>
        /// Maps suit names from a response to card state ids. The lookup uses the default comparer,
        /// so it is case-sensitive: "SPADES" maps to spadesCard, while "spades" or any other key
        /// yields null.
        /// </summary>
        private Dictionary<string, string> _cardsFromServer = new Dictionary<string, string> { {"SPADES", CARD_SPADES}, {"HEARTS", CARD_HEARTS},
                                                                                                {"DIAMONDS", CARD_DIAMONDS}, {"CLUBS", CARD_CLUBS} };
        
        private bool _isDisposed = false;

        /// <summary>
        /// Every event starts as an empty lambda, so raising one never needs a null check. The Wait
        /// methods attach a handler for one await and then detach it.
        /// </summary>
        public event Action OnRedButtonPressed = () => { };
        public event Action OnBlackButtonPressed = () => { };
        public event Action OnRedButtonLongPressed = () => { };
        public event Action OnBlackButtonLongPressed = () => { };
        public event Action OnCollectButtonPressed = () => { };
        public event Action OnShareWinButtonPressed = () => { };
        public event Action OnStartDoubleXPButtonPressed = () => { };
        public event Action OnClosePressed = () => { };
        public event Action OnCashOutPressed = () => { };
        public event Action OnUndoPressed = () => { };
        public event Action OnBuyBackPressed = () => { };
        public event Action OnCardFlight = () => { };
        public event Action OnCardShownCompleted = () => { };
        public event Action OnCardToHistoryCompleted = () => { };
        public event Action OnCardHideComplete = () => { };
        public event Action OnVanishingComplete = () => { };
        public event Action OnWinLabelShown = () => { };
        public event Action OnLoseLabelShown = () => { };
        public event Action OnButtonAway = () => { };
        public event Action OnHideMarker = () => { };
        public event Action OnLoseCoinsHide = () => { };
        public event Action OnLoseXpHide = () => { };
        public event Action OnLoseUndoHide = () => { };
        public event Action OnWinHide = () => { };
        public event Action OnCanceled = () => { };

        protected override bool PreserveAspectRation
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Passes the folder "DOS" and the name "scene.object" to the base screen with a hierarchic
        /// content manager.
        /// </summary>
        public DosScreen(IHierarchicContentManager contentManager) : base(SCENE_FOLDER, SCENE_NAME, contentManager)
        {

        }
        /// <summary>
        /// Uses _root, _cardStates, _cardFly, _redButton, _hideMarker and _messages, which
        /// InitializeComponents assigns, so those lookups must already have run. Subscribe
        /// dereferences the states found here, so this must precede Subscribe.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            _tableShowState = _root.StateMachine.FindStateById(TABLE_SHOW);
            _gameHideState = _root.StateMachine.FindStateById(GAME_HIDE);
            _cardShowState = _cardStates.StateMachine.FindStateById(CARD_HOLDER_SHOW);
            _cardHideState = _cardStates.StateMachine.FindStateById(CARD_HOLDER_HIDE);
            _cardHistoryState = _cardStates.StateMachine.FindStateById(CARD_HOLDER_HISTORY);
            _flyState = _cardFly.StateMachine.FindStateById(FLIGHT);
            _historyChangeState = _root.StateMachine.FindStateById(HISTORY_CHANGE);
            _onButtonAwayState = _redButton.StateMachine.FindStateById("away");
            _tableHideMarkerState = _hideMarker.StateMachine.FindStateById("move_hidemarker");
            _vanishingState = _root.StateMachine.FindStateById(SHOW_VANISHING);
            _winMessageState = _messages.StateMachine.FindStateById(WIN_MESSAGE);
            _loseMessageState = _messages.StateMachine.FindStateById(LOSE_MESSAGE);
            _vanishingHideMarker = _root.StateMachine.FindStateById("hide_marker_vanishing");

            // Looks up historyHolder0..historyHolder3 on _scene rather than _root, and adds them
            // in index order so that list position matches the holder number.
            for (uint cardNumber = 0; cardNumber < MAX_HISTORY_COUNT; cardNumber++)
            {
                _cardHistoryHolderList.Add(_scene.FindById<SceneObject>("historyHolder" + cardNumber));
            }
        }

        /// <summary>
        /// Must run before SetStartStates, because CardVisible posts to _cardObject's state
        /// machine.
        /// </summary>
        private void LoadInternalResources()
        {
            _cardObject = _dosLoader.LoadObject("card.object");
            _card.AddChild(_cardObject);
        }

        /// <summary>
        /// Needs _cardHistoryHolderList, which OnInitialized has already filled.
        /// </summary>
        private void InitializeHistoryPanel()
        {
            _historyPanel = new DosHistoryPanel(_dosLoader, _root, _cardHistoryHolderList, _dosDataProvider);

            _historyPanel.Initialize();
        }

        /// <summary>
        /// Hands the panel one win per round, indexed from 0 to RoundsCount-1.
        /// </summary>
        private void InitializeRoundPanel()
        {
            _roundPanel = new RoundPanel(_root, _dosDataProvider);

            // The list's capacity is preset to RoundsCount. With RoundsCount 3 it holds
            // RoundWinByIndex(0), (1) and (2), and with 0 it stays empty.
            List<double> roundValues = new List<double>(_dosDataProvider.RoundsCount);
            for (int i = 0; i < _dosDataProvider.RoundsCount; i++)
            {
                roundValues.Add(_dosDataProvider.RoundWinByIndex(i));
            }

            _roundPanel.InitializeRoundValues(roundValues);
        }

        /// <summary>
        /// The order matters: the provider is stored first because both panels and the indicators
        /// read it, and the card object is loaded before SetStartStates shows its back. The screen
        /// then starts with the card hidden, the buttons locked and labels matching CurrentRound.
        /// </summary>
        public void Initialize(IDosDataProvider dataProvider)
        {
            _dosDataProvider = dataProvider;
            _dosLoader = new DosResourceHelper(ContentManager, _sceneBuilder);
            LoadInternalResources();
            InitializeRoundPanel();
            InitializeHistoryPanel();

            SetStartStates(_dosDataProvider.CurrentRound);
            UpdateGameIndicators();
        }

        /// <summary>
        /// Each handler forwards to a screen event. Calling this twice attaches every handler
        /// twice, so each click or finished animation would then raise its event twice.
        /// </summary>
        public void Subscribe()
        {
            _cashOutButton.Clicked += () => OnCashOutPressed();
            _collectBuybackButton.Clicked += () => OnCollectButtonPressed();
            _collectButton.Clicked += () => OnShareWinButtonPressed();
            _startButton.Clicked += () => OnStartDoubleXPButtonPressed();
            _undoButton.Clicked += () => OnUndoPressed();
            _reclaimButton.Clicked += () => OnBuyBackPressed();
            _closeBtn.Clicked += () => OnClosePressed();
            _redButton.Clicked += () => OnRedButtonPressed();
            _blackButton.Clicked += () => OnBlackButtonPressed();
            
            // Each finished enter action of a looked-up state raises the event awaited by the
            // matching Wait method, for example card_show completing ends WaitCardShown.
            _cardShowState.EnterAction.Done += () => OnCardShownCompleted();
            _flyState.EnterAction.Done += () => OnCardFlight();
            _cardHideState.EnterAction.Done += () => OnCardHideComplete();
            _tableHideMarkerState.EnterAction.Done += () => OnHideMarker();
            _vanishingState.EnterAction.Done += () => OnVanishingComplete();
            _winMessageState.EnterAction.Done += () => OnWinLabelShown();
            _loseMessageState.EnterAction.Done += () => OnLoseLabelShown();
            // When the vanishing hide-marker state finishes, the win and cash-out labels are reset
            // to "@0" through the property setters.
            _vanishingHideMarker.EnterAction.Done += () => ResetGameIndicators();
        }

        public void Unsubscribe()
        {

        }

        /// <summary>
        /// Pair with WaitWinLabel, which completes when the win_animation state's enter action is
        /// done.
        /// </summary>
        public void ShowWinLabel()
        {
            _messages.StateMachine.PostEvent(new ParamEvent<FastString>(WIN_MESSAGE));
        }

        public async Task WaitWinLabel()
        {
            AsyncEvent ev = new AsyncEvent();
            // The event field is passed by ref, because delegates are immutable and the helper
            // must change the field itself to attach. The matching UnsubscribeRef after the await
            // removes the handler again.
            await ev.SubscribeRef<bool>(ref OnWinLabelShown, false);
            ev.UnsubscribeRef(ref OnWinLabelShown);
        }

        /// <summary>
        /// Forwards a per-frame update to the round panel, which exists only after Initialize.
        /// </summary>
        public void Update()
        {
            _roundPanel.Update();
        }

        private void ShowLoseLabel()
        {
            _messages.StateMachine.PostEvent(new ParamEvent<FastString>(LOSE_MESSAGE));
        }

        /// <summary>
        /// Posts the same event that _vanishingState was looked up by, so WaitVanishing completes
        /// when that state's enter action finishes.
        /// </summary>
        private void ShowVanishing()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>(SHOW_VANISHING));
        }

        private async Task WaitLoseLabel()
        {
            AsyncEvent ev = new AsyncEvent();
            await ev.SubscribeRef<bool>(ref OnLoseLabelShown, false);

            ev.UnsubscribeRef(ref OnLoseLabelShown);
        }
        private async Task WaitVanishing()
        {
            AsyncEvent ev = new AsyncEvent();
            await ev.SubscribeRef<bool>(ref OnVanishingComplete, false);
            ev.UnsubscribeRef(ref OnVanishingComplete);
        }
        #region Lose Flow
        /// <summary>
        /// Progress flow from one animation to another. With triggers;
        /// </summary>
        public async Task ShowLoseAnimations()
        {
            // The lose label is posted only after the vanishing animation reports done, so the two
            // never overlap.
            ShowVanishing();
            await WaitVanishing();
            ShowLoseLabel();
        }
        #endregion
        #region Recovery Flow
        /// <summary>
        /// Posts recovery_flow to the messages machine. Nothing in this class awaits its end.
        /// </summary>
        public void ShowRecoveryLabel()
        {
            _messages.StateMachine.PostEvent(new ParamEvent<FastString>(RECOVERY_MESSAGE));
        }
        #endregion

        /// <summary>
        /// Hides the card and waits for the card_hide enter action to finish. It then sends both
        /// color buttons away, posts game_hide and then the result scene to the root, so the result
        /// appears after the game is hidden. It returns once the events are posted, without waiting
        /// for the result animation.
        /// </summary>
        public async Task ToCompletionState(string finalSceneName, bool enableTrs = false)
        {
            HideGameScene();

            AsyncEvent ev = new AsyncEvent();

            await ev.SubscribeRef<bool>(ref OnCardHideComplete, false);

            ev.UnsubscribeRef(ref OnCardHideComplete);

            _redButton.StateMachine.PostEvent(new ParamEvent<FastString>("away"));
            _blackButton.StateMachine.PostEvent(new ParamEvent<FastString>("away"));
            _root.StateMachine.PostEvent(new ParamEvent<FastString>(GAME_HIDE));
            _root.StateMachine.PostEvent(new ParamEvent<FastString>(finalSceneName));

            // When enableTrs is set, the status-points block is enabled after the result scene is
            // posted.
            if (enableTrs)
            {
                EnableStatusPoints();
            }
        }

        /// <summary>
        /// Completes when the move_hidemarker state's enter action finishes. HideTable posts that
        /// event, so call HideTable first.
        /// </summary>
        public async Task WaitHideTable()
        {
            AsyncEvent ev = new AsyncEvent();
            await ev.SubscribeRef<bool>(ref OnHideMarker, false);

            ev.UnsubscribeRef(ref OnHideMarker);
        }

        /// <summary>
        /// Each Wait...Pressed method passes its own ButtonType value to the subscription and
        /// returns whatever the await yields, detaching its handler afterwards so a later click
        /// raises nothing here.
        /// </summary>
        public async Task<ButtonType> WaitClosePressed()
        {
            AsyncEvent ev = new AsyncEvent();
            ButtonType clickedButton = await ev.SubscribeRef<ButtonType>(ref OnClosePressed, ButtonType.CloseButton);
            
            ev.UnsubscribeRef(ref OnClosePressed);
            return clickedButton;
        }

        public async Task<ButtonType> WaitCollectPressed()
        {
            AsyncEvent ev = new AsyncEvent();
            ButtonType clickedButton = await ev.SubscribeRef<ButtonType>(ref OnCollectButtonPressed, ButtonType.Collect);

            ev.UnsubscribeRef(ref OnCollectButtonPressed);
            return clickedButton;
        }

        public async Task<ButtonType> WaitSharePressed()
        {
            AsyncEvent ev = new AsyncEvent();
            ButtonType clickedButton = await ev.SubscribeRef<ButtonType>(ref OnShareWinButtonPressed, ButtonType.Collect);

            ev.UnsubscribeRef(ref OnShareWinButtonPressed);
            return clickedButton;
        }

        public async Task<ButtonType> WaitStartPressed()
        {
            AsyncEvent ev = new AsyncEvent();
            ButtonType clickedButton = await ev.SubscribeRef<ButtonType>(ref OnStartDoubleXPButtonPressed, ButtonType.Start);

            ev.UnsubscribeRef(ref OnStartDoubleXPButtonPressed);
            return clickedButton;
        }

        public async Task<ButtonType> WaitUndoPressed()
        {
            AsyncEvent ev = new AsyncEvent();
            ButtonType clickedButton = await ev.SubscribeRef<ButtonType>(ref OnUndoPressed, ButtonType.UndoButton);

            ev.UnsubscribeRef(ref OnUndoPressed);
            return clickedButton;
        }

        public async Task<ButtonType> WaitBuyBackPressed()
        {
            AsyncEvent ev = new AsyncEvent();
            ButtonType clickedButton = await ev.SubscribeRef<ButtonType>(ref OnBuyBackPressed, ButtonType.BuyBackButton);

            ev.UnsubscribeRef(ref OnBuyBackPressed);
            return clickedButton;
        }

        public async Task<ButtonType> WaitCashOutPressed()
        {
            AsyncEvent ev = new AsyncEvent();
            ButtonType clickedButton = await ev.SubscribeRef<ButtonType>(ref OnCashOutPressed, ButtonType.CashOut);

            ev.UnsubscribeRef(ref OnCashOutPressed);
            return clickedButton;
        }

        public async Task<ButtonType> WaitRedPressed()
        {
            AsyncEvent ev = new AsyncEvent();
            ButtonType clickedButton = await ev.SubscribeRef<ButtonType>(ref OnRedButtonPressed, ButtonType.RedButton);

            ev.UnsubscribeRef(ref OnRedButtonPressed);
            return clickedButton;
        }

        public async Task<ButtonType> WaitRedPressedLong()
        {
            AsyncEvent ev = new AsyncEvent();
            ButtonType clickedButton = await ev.SubscribeRef<ButtonType>(ref OnRedButtonLongPressed, ButtonType.RedButton_Long);

            ev.UnsubscribeRef(ref OnRedButtonLongPressed);
            return clickedButton;
        }

        public async Task<ButtonType> WaitBlackPressedLong()
        {
            AsyncEvent ev = new AsyncEvent();
            ButtonType clickedButton = await ev.SubscribeRef<ButtonType>(ref OnBlackButtonLongPressed, ButtonType.BlackButton_Long);

            ev.UnsubscribeRef(ref OnBlackButtonLongPressed);
            return clickedButton;
        }

        public async Task<ButtonType> WaitBlackPressed()
        {
            AsyncEvent ev = new AsyncEvent();
            ButtonType clickedButton = await ev.SubscribeRef<ButtonType>(ref OnBlackButtonPressed, ButtonType.BlackButton);

            ev.UnsubscribeRef(ref OnBlackButtonPressed);
            return clickedButton;
        }

        /// <summary>
        /// Waits for animation of shown card
        /// </summary>
        /// <returns>Returns when animation completes</returns>
        public async Task WaitCardShown()
        {
            // OnCardShownCompleted is raised only by the handler Subscribe puts on the card_show
            // state's enter action.
            AsyncEvent ev = new AsyncEvent();
            await ev.SubscribeRef<bool>(ref OnCardShownCompleted, false);
            ev.UnsubscribeRef(ref OnCardShownCompleted);
        }

        /// <summary>
        /// Waits for animation of card flight to history panel
        /// </summary>
        /// <returns>Returns when animation completes</returns>
        public async Task WaitCardFlight()
        {
            // Raised when the flight state's enter action on _cardFly finishes. ContinueGame posts
            // the event that starts it.
            AsyncEvent ev = new AsyncEvent();
            await ev.SubscribeRef<bool>(ref OnCardFlight, false);
            ev.UnsubscribeRef(ref OnCardFlight);
        }

        /// <summary>
        /// Labels are filled before the transition starts, so the result panel shows the new values
        /// when it appears. The same order holds for the other To...State methods.
        /// </summary>
        public async Task ToLoseCoinsState()
        {
            UpdateLoseCoinsIndicators();
            await ToCompletionState("lose_coins_show");
        }

        public async Task ToLoseXPState()
        {
            UpdateLoseXpIndicators();
            await ToCompletionState("lose_xp_show");
        }

        /// <summary>
        /// enableTrs also turns on the status-points block once the undo result is shown.
        /// </summary>
        public async Task ToUndoState(bool enableTrs)
        {
            UpdateUndoIndicators();
            await ToCompletionState("lose_undo_show", enableTrs);
        }

        /// <summary>
        /// The buy-back panel shows the original win and the status points, set by
        /// UpdateBuyBackIndicators.
        /// </summary>
        public async Task ToBuyBackState(bool enableTrs)
        {
            UpdateBuyBackIndicators();
            await ToCompletionState("lose_buyback_show", enableTrs);
        }

        /// <summary>
        /// The win panel shows the current round's win from the provider.
        /// </summary>
        public async Task ToCompleteState()
        {
            UpdateWinIndicators();
            await ToCompletionState("win_show");
        }

        public void UpdateUndoText(double price)
        {
            _undoButtonText.Text = UNDO_TEXT + price.ToString();
        }

        public void UpdateBuyBackText(double price)
        {
            _reclaimButtonText.Text = RECLAIM_TEXT + price.ToString();
        }

        /// <summary>
        /// Reads the win at CurrentRound itself, not at the previous round as the undo and cash-out
        /// labels do.
        /// </summary>
        public void UpdateWinIndicators()
        {
            CoinsWinAmount = _dosDataProvider.RoundWinByIndex(_dosDataProvider.CurrentRound).ToCommaSeparatedString();
        }

        /// <summary>
        /// Shows what an undo would restore: in round 0 or below it is the original win, otherwise
        /// the previous round's win, so CurrentRound 2 shows RoundWinByIndex(1).
        /// </summary>
        public void UpdateUndoIndicators()
        {
            if (_dosDataProvider.CurrentRound <= 0)
            {
                CoinsWinAmount = _dosDataProvider.OriginalWinAmount.ToCommaSeparatedString();
            }
            else
            {
                CoinsWinAmount = _dosDataProvider.RoundWinByIndex(_dosDataProvider.CurrentRound - 1).ToCommaSeparatedString();
            }
            
            TrsStatusPoints = _dosDataProvider.TrsPoints.ToCommaSeparatedString();
        }

        /// <summary>
        /// These three post to the status-points machine. HideTable calls HideStatusPoints when it
        /// is given enableTrs.
        /// </summary>
        public void EnableStatusPoints()
        {
            _statusPoints.StateMachine.PostEvent(new ParamEvent<FastString>("enable_status_points"));
        }

        public void HideStatusPoints()
        {
            _statusPoints.StateMachine.PostEvent(new ParamEvent<FastString>("hide_status_points"));
        }

        public void DisableStatusPoints()
        {
            _statusPoints.StateMachine.PostEvent(new ParamEvent<FastString>("disabled_status_points"));
        }

        /// <summary>
        /// Buy-back always shows the original win, whatever the round.
        /// </summary>
        public void UpdateBuyBackIndicators()
        {
            CoinsWinAmount = _dosDataProvider.OriginalWinAmount.ToCommaSeparatedString();
            TrsStatusPoints = _dosDataProvider.TrsPoints.ToCommaSeparatedString();
        }

        /// <summary>
        /// rewardValue must parse as an int, or int.Parse throws. A value of "120" becomes 2 hours:
        /// WinXp shows "2" and the "hours" state is posted.
        /// </summary>
        public void UpdateLoseXpIndicators()
        {
            DoubleXpTimeVariant timeValue = ConvetMinutesForDoubleXp(int.Parse(_dosDataProvider.LoseOption.rewardValue));

            WinXp = timeValue.TimeValue.ToString();
            _xpTimeVariants.StateMachine.PostEvent(new ParamEvent<FastString>(timeValue.TimeVariantStateName));
        }

        /// <summary>
        /// Percentage takes rewardValue as text, so "25" shows as "25%".
        /// </summary>
        public void UpdateLoseCoinsIndicators()
        {
            CoinsWinAmount = _dosDataProvider.LoseOption.coinsReward.ToCommaSeparatedString();
            Percentage = _dosDataProvider.LoseOption.rewardValue;
        }

        /// <summary>
        /// Cash-out shows the last won amount and the upper label shows the current round's amount.
        /// In round 0 or below, cash-out falls back to the original win, while in round 3 it shows
        /// RoundWinByIndex(2) and the upper label shows RoundWinByIndex(3).
        /// </summary>
        public void UpdateGameIndicators()
        {
            if (_dosDataProvider.CurrentRound <= 0)
            {
                CashOutAmount = _dosDataProvider.OriginalWinAmount.ToCommaSeparatedString();
            }
            else
            {
                CashOutAmount = _dosDataProvider.RoundWinByIndex(_dosDataProvider.CurrentRound - 1).ToCommaSeparatedString();
            }

            WinCoinsText = _dosDataProvider.RoundWinByIndex(_dosDataProvider.CurrentRound).ToCommaSeparatedString();
        }

        public void ResetGameIndicators()
        {
            WinCoinsText = "0";
            CashOutAmount = "0";
        }

        public string CoinsWinAmount
        {
            get { return _winText.Text; }
            set { _winText.Text = string.Format("@{0}", value); }
        }

        public string WinCoinsText
        {
            get { return _winUpText.Text; }
            set { _winUpText.Text = string.Format("@{0}", value); }
        }

        public string CashOutAmount
        {
            get { return _cashOutText.Text; }
            set { _cashOutText.Text = string.Format("@{0}", value); }
        }

        public string Percentage
        {
            get { return _percent.Text; }
            set { _percent.Text = value + "%"; }
        }

        public string WinXp
        {
            get { return _xpText.Text; }
            set { _xpText.Text = value; }
        }

        /// <summary>
        /// A value of "5" shows as "+5 Status Points". The getter returns that full text.
        /// </summary>
        public string TrsStatusPoints
        {
            get { return _value.Text; }
            set { _value.Text = "+" + value + " Status Points"; }
        }

        /// <summary>
        /// Starts the flight and history animations, then awaits the history panel. The face id is
        /// read before OnCardHistoryEnded turns the card back to CARD_SHIRT, so the history gets
        /// the face and not the card back.
        /// </summary>
        public async Task ContinueGame()
        {
            _cardFly.StateMachine.PostEvent(new ParamEvent<FastString>(FLIGHT));
            _cardStates.StateMachine.PostEvent(new ParamEvent<FastString>(CARD_HOLDER_HISTORY));
            
            // ActiveStates[0] must exist. It holds the face state CardVisible last posted, such as
            // heartsCard.
            await _historyPanel.AddCardToHistory(_cardObject.StateMachine.ActiveStates[0].Id.String);

            _moneyParticles.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
            // Shows the card back again and unlocks the buttons for the next guess.
            OnCardHistoryEnded();

            // Reads the provider's CurrentRound. The round panel's own counter is advanced just
            // after, separately from the provider.
            UpdateGameIndicators();

            _roundPanel.CurrentRound++;
        }

        /// <summary>
        /// Shows or hides the card container, sets the card face and returns the holder to
        /// card_visible. With no second argument the face is CARD_SHIRT.
        /// </summary>
        public void CardVisible(bool flag, string cardType = CARD_SHIRT)
        {
            _card.Hidden = !flag;
            _cardObject.StateMachine.PostEvent(new ParamEvent<FastString>(cardType));
            _cardStates.StateMachine.PostEvent(new ParamEvent<FastString>(CARD_HOLDER_VISIBLE));
        }

        /// <summary>
        /// Maps the response to a face, shows it, plays card_show, locks the buttons and waits
        /// until the show animation is done. A response outside the map passes null as the face.
        /// </summary>
        public async Task ShowCardAnimated(string cardType)
        {
            CardVisible(true, GetCardStateFromResponse(cardType));
            _cardStates.StateMachine.PostEvent(new ParamEvent<FastString>(CARD_HOLDER_SHOW));
            OnCardShow();
            await WaitCardShown();
        }

        /// <summary>
        /// TryGetValue leaves card as null when the key is missing, so an unmapped response returns
        /// null.
        /// </summary>
        private string GetCardStateFromResponse(string response)
        {
            string card = null;
            _cardsFromServer.TryGetValue(response, out card);
            return card;
        }

        /// <summary>
        /// The currentRound argument isn't read. The start state is always a hidden card back with
        /// locked buttons.
        /// </summary>
        private void SetStartStates(int currentRound)
        {
            CardVisible(false, CARD_SHIRT);
            EnableGameButtons(false);
        }

        /// <summary>
        /// Sets touchability of red, black and cash-out together. Only when locking does it also
        /// clear the Down flag on red and black and call DoClick on both.
        /// </summary>
        public void EnableGameButtons(bool flag)
        {
            _redButton.IsTouchable = flag;
            _blackButton.IsTouchable = flag;
            _cashOutButton.IsTouchable = flag;

            if (!flag)
            {
                _blackButton.Down = _redButton.Down = false;
                _blackButton.DoClick();
                _redButton.DoClick();
            }
        }

        public void HideLoseXp()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("lose_xp_hide"));
        }

        public void HideLoseCoins()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("lose_coins_hide"));
        }

        public void HideLoseUndo()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("lose_undo_hide"));
        }

        public void HideLoseBuyBack()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("lose_buyback_hide"));
        }

        public void HideWin()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("win_hide"));
        }

        /// <summary>
        /// Pair with WaitHideTable, which ends when the move_hidemarker enter action posted here
        /// finishes. Status points are hidden only when enableTrs is set.
        /// </summary>
        public void HideTable(bool enableTrs)
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("table_hide"));
            _hideMarker.StateMachine.PostEvent(new ParamEvent<FastString>("move_hidemarker"));

            if (enableTrs)
            {
                HideStatusPoints();
            }
        }

        /// <summary>
        /// Starts card_hide. ToCompletionState waits for it through OnCardHideComplete.
        /// </summary>
        private void HideGameScene()
        {
            _cardStates.StateMachine.PostEvent(new ParamEvent<FastString>(CARD_HOLDER_HIDE));
        }

        private void OnCardShow()
        {
            EnableGameButtons(false);
        }

        private void OnCardHistoryEnded()
        {
            CardVisible(true);
            EnableGameButtons(true);
        }

        /// <summary>
        /// Raises OnCanceled and returns true every time.
        /// </summary>
        public override bool OnNavigateBack()
        {
            OnCanceled();
            return true;
        }

        /// <summary>
        /// The flag is set and Disposing raised before base disposal, so handlers still run while
        /// the scene is alive.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _isDisposed = true;
            Disposing();
            base.Dispose(disposing);
        }

        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Turns minutes into a value and a unit state: 1 gives (1, minute), 45 gives (45,
        /// minutes), 90 gives (1, hour) and 150 gives (2, hours). Zero or a negative count throws
        /// AnalyticException.
        /// </summary>
        private static DoubleXpTimeVariant ConvetMinutesForDoubleXp(int minutes)
        {
            if (minutes <= 0)
            {
                throw new Slots.Common.Exceptions.AnalyticException("Double XP minutes value must be positive");
            }

            // minutes is positive here, so the cast keeps its value.
            uint time = (uint) minutes;
            string state;

            if (minutes == 1)
            {
                state = TIME_MINUTE;
            }
            else if (minutes < 60)
            {
                state = TIME_MINUTES;
            }
            else
            {
                // Integer division drops the remainder, so anything from 60 to 119 minutes shows
                // as 1 hour.
                int hours = minutes / 60;
                state = hours == 1 ? TIME_HOUR : TIME_HOURS;
                time = (uint) hours;
            }

            return new DoubleXpTimeVariant(time, state);
        }

        /// <summary>
        /// A read-only pair of the number to display and the xpTimeVariants state to post for it.
        /// </summary>
        private struct DoubleXpTimeVariant
        {
            public readonly string TimeVariantStateName;
            public readonly uint TimeValue;

            public DoubleXpTimeVariant(uint timeValue, string timeVariantStateName)
            {
                TimeValue = timeValue;
                TimeVariantStateName = timeVariantStateName;
            }
        }

        #region Methods from writer
        /// <summary>
        /// Builds the screen from a plain content manager and the scene name alone, without the
        /// folder used by the other constructor.
        /// </summary>
        public DosScreen(IContentManager contentManager) : base(contentManager, SCENE_NAME) {}
        /// <summary>
        /// Each method from here on posts one fixed event id to one state machine and waits for
        /// nothing.
        /// </summary>
        public void Root_InitVanishing()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("init_vanishing"));
        }
        /// <summary>
        /// Posts the same event as ShowVanishing, so WaitVanishing also completes after this one.
        /// </summary>
        public void Root_ShowVanishing()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>(SHOW_VANISHING));
        }
        public void Root_HideMarkerVanishing()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("hide_marker_vanishing"));
        }
        public void Root_EmptyStateVanishing()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("empty_state_vanishing"));
        }
        public void Root_TableShow()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("table_show"));
        }
        public void Root_GameLoseHide()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("game_lose_hide"));
        }
        public void Root_GameHide()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("game_hide"));
        }
        public void Root_TableHide()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("table_hide"));
        }
        public void Root_HistoryChange()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("history_change"));
        }
        public void Root_HistoryAppear()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("history_appear"));
        }
        public void Root_HistoryStatic()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("history_static"));
        }
        public void Root_LoseMusicPlay()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("lose_music_play"));
        }
        public void Root_BgMusicStop()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("bg_music_stop"));
        }
        public void Root_LoseMusicStop()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("lose_music_stop"));
        }
        public void Root_BgMusicPlay()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("bg_music_play"));
        }
        public void Root_WinMusicPlay()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("win_music_play"));
        }
        public void Root_WinMusicStop()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("win_music_stop"));
        }
        public void Root_LoseCoinsHide()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("lose_coins_hide"));
        }
        public void Root_LoseBuybackShow()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("lose_buyback_show"));
        }
        public void Root_LoseUndoHide()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("lose_undo_hide"));
        }
        public void Root_WinShow()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("win_show"));
        }
        public void Root_LoseCoinsShow()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("lose_coins_show"));
        }
        public void Root_LoseUndoShow()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("lose_undo_show"));
        }
        public void Root_Init()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("init"));
        }
        public void Root_LoseXpHide()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("lose_xp_hide"));
        }
        public void Root_WinHide()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("win_hide"));
        }
        public void Root_LoseXpShow()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("lose_xp_show"));
        }
        public void Root_LoseBuybackHide()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("lose_buyback_hide"));
        }
        /// <summary>
        /// The rounds_1 to rounds_3 events are posted only from these methods in this class.
        /// </summary>
        public void Root_Rounds2()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("rounds_2"));
        }
        public void Root_Rounds3()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("rounds_3"));
        }
        public void Root_Rounds1()
        {
            _root.StateMachine.PostEvent(new ParamEvent<FastString>("rounds_1"));
        }
        public void Messages_Empty()
        {
            _messages.StateMachine.PostEvent(new ParamEvent<FastString>("empty"));
        }
        public void Messages_WinAnimation()
        {
            _messages.StateMachine.PostEvent(new ParamEvent<FastString>("win_animation"));
        }
        public void Messages_RecoveryFlow()
        {
            _messages.StateMachine.PostEvent(new ParamEvent<FastString>("recovery_flow"));
        }
        public void Messages_LoseAnimation()
        {
            _messages.StateMachine.PostEvent(new ParamEvent<FastString>("lose_animation"));
        }
        public void Messages_NormalFlow()
        {
            _messages.StateMachine.PostEvent(new ParamEvent<FastString>("normal_flow"));
        }
        /// <summary>
        /// Post the same ids as EnableStatusPoints, DisableStatusPoints and HideStatusPoints.
        /// </summary>
        public void StatusPoints_EnableStatusPoints()
        {
            _statusPoints.StateMachine.PostEvent(new ParamEvent<FastString>("enable_status_points"));
        }
        public void StatusPoints_DisabledStatusPoints()
        {
            _statusPoints.StateMachine.PostEvent(new ParamEvent<FastString>("disabled_status_points"));
        }
        public void StatusPoints_HideStatusPoints()
        {
            _statusPoints.StateMachine.PostEvent(new ParamEvent<FastString>("hide_status_points"));
        }
        public void SndHourMin_Idle()
        {
            _sndHourMin.StateMachine.PostEvent(new ParamEvent<FastString>("idle"));
        }
        public void SndHourMin_Free()
        {
            _sndHourMin.StateMachine.PostEvent(new ParamEvent<FastString>("free"));
        }
        /// <summary>
        /// Same ids as the ones ConvetMinutesForDoubleXp returns.
        /// </summary>
        public void XpTimeVariants_Hours()
        {
            _xpTimeVariants.StateMachine.PostEvent(new ParamEvent<FastString>("hours"));
        }
        public void XpTimeVariants_Minutes()
        {
            _xpTimeVariants.StateMachine.PostEvent(new ParamEvent<FastString>("minutes"));
        }
        public void XpTimeVariants_Minute()
        {
            _xpTimeVariants.StateMachine.PostEvent(new ParamEvent<FastString>("minute"));
        }
        public void XpTimeVariants_Hour()
        {
            _xpTimeVariants.StateMachine.PostEvent(new ParamEvent<FastString>("hour"));
        }
        public void SndPercent_FreeCoinsOnTheHouse()
        {
            _sndPercent.StateMachine.PostEvent(new ParamEvent<FastString>("free_coins_on_the_house"));
        }
        public void SndPercent_Idle()
        {
            _sndPercent.StateMachine.PostEvent(new ParamEvent<FastString>("idle"));
        }
        public void HideMarker_MoveHidemarker()
        {
            _hideMarker.StateMachine.PostEvent(new ParamEvent<FastString>("move_hidemarker"));
        }
        public void HideMarker_Disable()
        {
            _hideMarker.StateMachine.PostEvent(new ParamEvent<FastString>("disable"));
        }
        public void HideMarker_DelayHidemarker()
        {
            _hideMarker.StateMachine.PostEvent(new ParamEvent<FastString>("delay_hidemarker"));
        }
        public void CardFly_Delay()
        {
            _cardFly.StateMachine.PostEvent(new ParamEvent<FastString>("delay"));
        }
        public void CardFly_Disable()
        {
            _cardFly.StateMachine.PostEvent(new ParamEvent<FastString>("disable"));
        }
        /// <summary>
        /// Same event ContinueGame posts to start the flight that WaitCardFlight waits on.
        /// </summary>
        public void CardFly_Flight()
        {
            _cardFly.StateMachine.PostEvent(new ParamEvent<FastString>("flight"));
        }
        public void CardStates_CardHide()
        {
            _cardStates.StateMachine.PostEvent(new ParamEvent<FastString>("card_hide"));
        }
        public void CardStates_EmptyStateCard()
        {
            _cardStates.StateMachine.PostEvent(new ParamEvent<FastString>("empty_state_card"));
        }
        public void CardStates_HideMarkerCard()
        {
            _cardStates.StateMachine.PostEvent(new ParamEvent<FastString>("hide_marker_card"));
        }
        public void CardStates_CardVisible()
        {
            _cardStates.StateMachine.PostEvent(new ParamEvent<FastString>("card_visible"));
        }
        public void CardStates_CardShow()
        {
            _cardStates.StateMachine.PostEvent(new ParamEvent<FastString>("card_show"));
        }
        public void CardStates_Disabled()
        {
            _cardStates.StateMachine.PostEvent(new ParamEvent<FastString>("disabled"));
        }
        /// <summary>
        /// Same event ContinueGame posts to move the card holder toward history.
        /// </summary>
        public void CardStates_CardMoveToHisory()
        {
            _cardStates.StateMachine.PostEvent(new ParamEvent<FastString>("card_move_to_hisory"));
        }
        public void BlackButton_Init()
        {
            _blackButton.StateMachine.PostEvent(new ParamEvent<FastString>("init"));
        }
        public void BlackButton_Away()
        {
            _blackButton.StateMachine.PostEvent(new ParamEvent<FastString>("away"));
        }
        public void BlackButton_Up()
        {
            _blackButton.StateMachine.PostEvent(new ParamEvent<FastString>("up"));
        }
        public void RedButton_Init()
        {
            _redButton.StateMachine.PostEvent(new ParamEvent<FastString>("init"));
        }
        public void RedButton_Away()
        {
            _redButton.StateMachine.PostEvent(new ParamEvent<FastString>("away"));
        }
        public void RedButton_Up()
        {
            _redButton.StateMachine.PostEvent(new ParamEvent<FastString>("up"));
        }
        public void MoneyParticles_Init()
        {
            _moneyParticles.StateMachine.PostEvent(new ParamEvent<FastString>("init"));
        }
        public void MoneyParticles_Hide()
        {
            _moneyParticles.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
        }
        public void MoneyParticles_Show()
        {
            _moneyParticles.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
        }
        public void CashOutButton_Disable()
        {
            _cashOutButton.StateMachine.PostEvent(new ParamEvent<FastString>("disable"));
        }
        public void CashOutButton_Up()
        {
            _cashOutButton.StateMachine.PostEvent(new ParamEvent<FastString>("up"));
        }

        /// <summary>
        /// Finds every part by id under root. Child texts are looked up after their parents, since
        /// _value, _undoButtonText, _reclaimButtonText, the Txt labels and _card are found inside
        /// objects assigned above. The base call comes last.
        /// </summary>
        protected override void InitializeComponents()
        {
            _root = _sceneObject.FindById<SceneObject>("root");
            _messages = _root.FindById<SceneObject>("messages");
            _statusPoints = _root.FindById<SceneObject>("StatusPoints");
            _percent = _root.FindById<TextSceneObject>("percent");
            _sndHourMin = _root.FindById<SceneObject>("SndHourMin");
            _closeBtn = _root.FindById<Button>("CloseBtn");
            _xpTimeVariants = _root.FindById<SceneObject>("xpTimeVariants");
            _xpText = _root.FindById<TextSceneObject>("xpText");
            _collectButton = _root.FindById<Button>("collectButton");
            _undoButton = _root.FindById<Button>("undoButton");
            _collectBuybackButton = _root.FindById<Button>("collectBuybackButton");
            _startButton = _root.FindById<Button>("startButton");
            _winText = _root.FindById<TextSceneObject>("winText");
            _reclaimButton = _root.FindById<Button>("reclaimButton");
            _sndPercent = _root.FindById<SceneObject>("SndPercent");
            _title3 = _root.FindById<TextSceneObject>("Title3");
            _title2 = _root.FindById<TextSceneObject>("Title2");
            _title1 = _root.FindById<TextSceneObject>("Title1");
            _roundTxt3 = _root.FindById<SceneObject>("RoundTxt3");
            _roundTxt2 = _root.FindById<SceneObject>("RoundTxt2");
            _roundTxt1 = _root.FindById<SceneObject>("RoundTxt1");
            _hideMarker = _root.FindById<SceneObject>("HideMarker");
            _cardFly = _root.FindById<SceneObject>("CardFly");
            _cardStates = _root.FindById<SceneObject>("cardStates");
            _blackButton = _root.FindById<Button>("blackButton");
            _redButton = _root.FindById<Button>("redButton");
            _moneyParticles = _root.FindById<SceneObject>("moneyParticles");
            _winUpText = _root.FindById<TextSceneObject>("winUpText");
            _cashOutText = _root.FindById<TextSceneObject>("cashOutText");
            _cashOutButton = _root.FindById<Button>("cashOutButton");
            _historyHolder3 = _root.FindById<SceneObject>("historyHolder3");
            _historyHolder2 = _root.FindById<SceneObject>("historyHolder2");
            _historyHolder1 = _root.FindById<SceneObject>("historyHolder1");
            _historyHolder0 = _root.FindById<SceneObject>("historyHolder0");
            _value = _statusPoints.FindById<TextSceneObject>("Value");
            _undoButtonText = _undoButton.FindById<TextSceneObject>("undoButtonText");
            _reclaimButtonText = _reclaimButton.FindById<TextSceneObject>("reclaimButtonText");
            _txt3 = _roundTxt3.FindById<TextSceneObject>("Txt3");
            _txt2 = _roundTxt2.FindById<TextSceneObject>("Txt2");
            _txt1 = _roundTxt1.FindById<TextSceneObject>("Txt1");
            _card = _cardStates.FindById<SceneObject>("card");
            base.InitializeComponents();
        }

        /// <summary>
        /// References assigned in InitializeComponents. OnInitialized, Subscribe and all posting
        /// methods use them.
        /// </summary>
        protected SceneObject _root;
        protected SceneObject _messages;
        protected SceneObject _statusPoints;
        protected TextSceneObject _percent;
        protected SceneObject _sndHourMin;
        protected Button _closeBtn;
        protected SceneObject _xpTimeVariants;
        protected TextSceneObject _xpText;
        protected Button _collectButton;
        protected Button _undoButton;
        protected Button _collectBuybackButton;
        protected Button _startButton;
        protected TextSceneObject _winText;
        protected Button _reclaimButton;
        protected SceneObject _sndPercent;
        protected TextSceneObject _title3;
        protected TextSceneObject _title2;
        protected TextSceneObject _title1;
        protected SceneObject _roundTxt3;
        protected SceneObject _roundTxt2;
        protected SceneObject _roundTxt1;
        protected SceneObject _hideMarker;
        protected SceneObject _cardFly;
        protected SceneObject _cardStates;
        protected Button _blackButton;
        protected Button _redButton;
        protected SceneObject _moneyParticles;
        protected TextSceneObject _winUpText;
        protected TextSceneObject _cashOutText;
        protected Button _cashOutButton;
        protected SceneObject _historyHolder3;
        protected SceneObject _historyHolder2;
        protected SceneObject _historyHolder1;
        protected SceneObject _historyHolder0;
        protected TextSceneObject _value;
        protected TextSceneObject _undoButtonText;
        protected TextSceneObject _reclaimButtonText;
        protected TextSceneObject _txt3;
        protected TextSceneObject _txt2;
        protected TextSceneObject _txt1;
        protected SceneObject _card;
        #endregion
    }
}
