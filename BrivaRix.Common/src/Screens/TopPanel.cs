/*
 * Shows the player's coins, level and experience, loyalty tier, personal offer timer and unread
 * count in the top bar, and turns its buttons' clicks into plain events. InitializeComponents
 * looks every part up by id and fills the protected fields that the other members use, and
 * OnInitialized wires the buttons to the events. Inititalize stores the game session that Redraw
 * and the sale timer read. Most visual changes are named events posted to the parts' state
 * machines, held once as FastString values in States, while the jackpot bar and its show button
 * are moved into holder objects inside a Game.Marshal call.
 */
using System;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Screens.Popups.TotalRewardSocial;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Slots.Common;
using Slots.Common.Navigation;
using Slots.Common.Utils;

namespace BrivaRix.Common.Screens
{
    /// <summary>
    /// The bar at the top of the lobby and the games: balance, level and experience, the menu,
    /// the double XP, sale and loyalty buttons, the deposit box widget and the jackpot bar. It
    /// only shows values and raises clicks; TopPanelControllerBase drives it.
    /// </summary>
    [SceneResource("Panels/Top/scene@.object", ScreenConstructor.SharedCM)]
    public class TopPanel : Screen
    {
        /// <summary>
        /// SwitchToState posts "lobby" to the root for Lobby and "plugin" for Plugin, and shows the
        /// back button only in Plugin.
        /// </summary>
        public enum State
        {
            Lobby,
            Plugin
        }

        /// <summary>
        /// The names posted to the scene's state machines, made once as static FastString values so
        /// each post reuses them; each must match a name those state machines handle.
        /// </summary>
        private static class States
        {
            public static readonly FastString LOBBY = FastString.Make("lobby");
            public static readonly FastString PLUGIN = FastString.Make("plugin");
            public static readonly FastString ON = FastString.Make("on");
            public static readonly FastString OFF = FastString.Make("off");
            public static readonly FastString SHOW = FastString.Make("show");
            public static readonly FastString HIDE = FastString.Make("hide");
            public static readonly FastString BLINK = FastString.Make("blink");
            public static readonly FastString STATIC = FastString.Make("static");
            public static readonly FastString DEFAULT = FastString.Make("default");
            public static readonly FastString GLOW_ON = FastString.Make("glow_on");
            public static readonly FastString GLOW_OFF = FastString.Make("glow_off");
            public static readonly FastString ROLL_UP = FastString.Make("roll_up");
            public static readonly FastString FULL_SCREEN = FastString.Make("full_screen");
            public static readonly FastString MAX_BET_RUSH_PINK = FastString.Make("max_bet_rush_pink");
            public static readonly FastString MAX_BET_RUSH_GRAY = FastString.Make("max_bet_rush_gray");
        }

        /// <summary>
        /// Set only by Inititalize; Redraw returns at once while it is null, but UpdateSaleTime,
        /// and UpdatePersonalOfferState with true, read it directly, so Inititalize must come
        /// before them.
        /// </summary>
        private GameSession _gameSession;

        protected SceneObject _root;
        protected TextSceneObject _coinsText;
        protected TextSceneObject _levelText;
        /// <summary>
        /// Two copies of the experience bar, one for each double XP look; UpdateDoubleXpState shows
        /// exactly one, and Redraw sets both so the one shown next already holds the current
        /// fraction.
        /// </summary>
        protected ProgressBar _progresExperienceDoubleOff;
        protected ProgressBar _progresExperienceDoubleOn;
        /// <summary>
        /// Each bar's own "ProgressAnim" child; both bars use that id, so InitializeComponents
        /// searches inside each bar rather than the whole scene.
        /// </summary>
        protected SceneObject _progresExperienceDoubleOffProgressAnim;
        protected SceneObject _progresExperienceDoubleOnProgressAnim;
        protected Button _backBtn;
        protected Button _coinsBtn;
        protected Button _buyCoinsBtn;
        /// <summary>
        /// The loyalty button gets no click event here; only SetTrsStatus and
        /// EnableLeftButtonGlowEffect post to its state machine.
        /// </summary>
        protected Button _trsBtn;
        protected Button _personalOfferBtn;
        protected TextSceneObject _saleTimeText;
        protected Button _buyDoubleXpBtn;
        protected Button _doubleXpInfoBtn;
        protected Button _menuButton;
        protected SceneObject _menuBadge;
        protected TextSceneObject _menuBadgeText;
        protected SceneObject _menu;
        protected Button _optionsBtn;
        protected Button _aboutBtn;
        protected Button _rateUsBtn;
        protected Button _inboxBtn;
        protected TextSceneObject _inboxCountText;
        protected SceneObject _fullScreenMenuPanel;
        /// <summary>
        /// Raises the same MenuButtonClick as _menuButton, so subscribers cannot tell which of the
        /// two was clicked.
        /// </summary>
        protected Button _fullScreenMenuPanelMenuButton;
        protected Button _fullScreenBtn;
        protected SceneObject _doubleXpTooltip;
        protected Button _doubleXpOnMaxBetIndicator;
        protected SceneObject _doubleXpOnMaxBetTooltip;
        /// <summary>
        /// Exposed through DepositBoxWidget and DepositBoxInitialTooltip; this class only looks
        /// them up and never changes them.
        /// </summary>
        protected SceneObject _depositBoxWidget;
        protected SceneObject _depositBoxInitialTooltip;
        /// <summary>
        /// _jackpotHolder receives the jackpot bar and _jackpotShowButtonHolder its show button;
        /// AddJackpotTopPanel fills both and JackpotTopPanelChangeVilibility shows or hides them
        /// together.
        /// </summary>
        protected SceneObject _jackpotHolder;
        protected SceneObject _jackpotShowButtonHolder;

        /// <summary>
        /// Each event is raised by one button wired in OnInitialized, except MenuButtonClick, which
        /// two buttons raise.
        /// </summary>
        public event Action BackClick;
        public event Action CoinsClick;
        public event Action OptionsClick;
        public event Action AboutClick;
        public event Action RateUsClick;
        public event Action BuyCoinsClick;
        public event Action PersonalOfferClick;
        public event Action InboxClick;
        public event Action BuyDoubleXpClick;
        public event Action FullscreenClick;
        public event Action OnDoubleXpInfoClick;
        public event Action MenuButtonClick;
        public event Action DoubleXpOnMaxbetIndicatorClick;

        /// <summary>
        /// The panel lives in the package folder at path (for example "Panels/Top") with its own
        /// content manager over the common one.
        /// </summary>
        public TopPanel(string path, NavigationStackService navigationStackService, IHierarchicContentManager commonContentManager,
            FeaturesChecker.FeaturesChecker featuresChecker, string sceneName)
            : base(path, sceneName, commonContentManager)
        {
        }

        public IScreen Screen
        {
            get { return this; }
        }

        public SceneObject Root
        {
            get { return _root; }
        }

        public SceneObject Menu
        {
            get { return _menu; }
        }

        public SceneObject MenuButton
        {
            get { return _menuButton; }
        }

        public SceneObject FullScreenMenuPanelMenuButton
        {
            get { return _fullScreenMenuPanelMenuButton; }
        }

        public SceneObject DoubleXpTooltip
        {
            get { return _doubleXpTooltip; }
        }

        public SceneObject DoubleXpOnMaxBetTooltip
        {
            get { return _doubleXpOnMaxBetTooltip; }
        }

        public SceneObject DepositBoxWidget
        {
            get { return _depositBoxWidget; }
        }

        public SceneObject DepositBoxInitialTooltip
        {
            get { return _depositBoxInitialTooltip; }
        }

        /// <summary>
        /// Goes straight to the indicator button, so the scene must contain
        /// DoubleXpOnMaxBetIndicator before this property is used.
        /// </summary>
        public bool DoubleXpOnMaxBetIndicatorVisible
        {
            get { return _doubleXpOnMaxBetIndicator.Visible; }
            set { _doubleXpOnMaxBetIndicator.Visible = value; }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Each lambda reads its event only when clicked, so handlers added to the event after
            // initialization still receive the click.
            Subscribe(_backBtn, () => BackClick.SafeInvoke());
            Subscribe(_coinsBtn, () => CoinsClick.SafeInvoke());
            Subscribe(_buyCoinsBtn, () => BuyCoinsClick.SafeInvoke());
            Subscribe(_personalOfferBtn, () => PersonalOfferClick.SafeInvoke());
            Subscribe(_buyDoubleXpBtn, () => BuyDoubleXpClick.SafeInvoke());
            Subscribe(_doubleXpInfoBtn, () => OnDoubleXpInfoClick.SafeInvoke());
            Subscribe(_menuButton, () => MenuButtonClick.SafeInvoke());
            Subscribe(_fullScreenMenuPanelMenuButton, () => MenuButtonClick.SafeInvoke());
            Subscribe(_fullScreenBtn, () => FullscreenClick.SafeInvoke());
            Subscribe(_optionsBtn, () => OptionsClick.SafeInvoke());
            Subscribe(_aboutBtn, () => AboutClick.SafeInvoke());
            Subscribe(_rateUsBtn, () => RateUsClick.SafeInvoke());
            Subscribe(_inboxBtn, () => InboxClick.SafeInvoke());
            Subscribe(_doubleXpOnMaxBetIndicator, () => DoubleXpOnMaxbetIndicatorClick.SafeInvoke());
        }

        /// <summary>
        /// A button the scene lacks is skipped.
        /// </summary>
        private void Subscribe(Button button, Action onClick)
        {
            if (button == null)
            {
                return;
            }
            _soundManager.Subscribe(button);
            button.Clicked += onClick;
        }

        public void Inititalize(GameSession gameSession)
        {
            _gameSession = gameSession;
            // Fixes both bars to 0..1, the range of the fraction Redraw computes; the coins are
            // shown at once from the session.
            _progresExperienceDoubleOff.Numeric.Min = _progresExperienceDoubleOn.Numeric.Min = 0;
            _progresExperienceDoubleOff.Numeric.Max = _progresExperienceDoubleOn.Numeric.Max = 1;
            UpdateCoins(gameSession.CurrentCoins);
            Redraw();
        }

        /// <summary>
        /// The lobby layout has the loyalty button in the left corner, a game's the back button.
        /// </summary>
        public void SwitchToState(State state)
        {
            var isLobby = state == State.Lobby;
            _root.PostStateMachineEvent(isLobby ? States.LOBBY : States.PLUGIN);
            _backBtn.Visible = !isLobby;
        }

        /// <summary>
        /// The loyalty button shows the tier; no tier shows the default look.
        /// </summary>
        public void SetTrsStatus(TrsStatusType? status)
        {
            // For example Bronze posts "bronze", RoyalDiamond "royal_diamond" and null "default";
            // the string is turned into a FastString only for a real tier.
            _trsBtn.PostStateMachineEvent(status.HasValue ? (FastString)TrsStatusToStateConverter.ToStateString(status.Value) : States.DEFAULT);
        }

        public void EnableLeftButtonGlowEffect(bool enabled)
        {
            // Posts to the same loyalty button as SetTrsStatus, so glow and tier events share its
            // state machine.
            _trsBtn.PostStateMachineEvent(enabled ? States.GLOW_ON : States.GLOW_OFF);
        }

        public void UpdateCoins(long coins)
        {
            _coinsText.Text = coins.ToCommaSeparatedString();
        }

        public void StartBlink()
        {
            // The coins text keeps blinking until StopBlink posts "static".
            _coinsText.PostStateMachineEvent(States.BLINK);
        }

        public void StopBlink()
        {
            _coinsText.PostStateMachineEvent(States.STATIC);
        }

        /// <summary>
        /// Shows the level and the experience within it, as a fraction of the next level's
        /// experience, on both bars.
        /// </summary>
        public void Redraw()
        {
            // Nothing is drawn before Inititalize or while the session has no level data yet.
            if (_gameSession == null || _gameSession.UserLevel == null)
            {
                return;
            }
            _levelText.Text = _gameSession.UserLevel.level.ToCommaSeparatedString();
            var next = _gameSession.UserLevel.nextLevelExperience;
            // With nextLevelExperience 2000 and CurrentExperience 500 the bars get 0.25;
            // experience beyond 2000 is held at 1, and a next level of 0 or less gives 0 rather
            // than an infinite or undefined fraction.
            var progress = next > 0 ? Math.Min(1f, (float)_gameSession.ExperienceController.CurrentExperience / next) : 0f;
            _progresExperienceDoubleOff.Numeric.Value = progress;
            _progresExperienceDoubleOn.Numeric.Value = progress;
        }

        /// <summary>
        /// Double XP on shows the animated bar, off the plain one; not shown hides the buy button.
        /// </summary>
        public void UpdateDoubleXpState(bool show, bool isAnimationActive)
        {
            // The two flags are independent: with show false the buy button is hidden yet still
            // receives the on or off event, and the bars switch whatever show is.
            _buyDoubleXpBtn.Visible = show;
            _progresExperienceDoubleOn.Visible = isAnimationActive;
            _progresExperienceDoubleOff.Visible = !isAnimationActive;
            _buyDoubleXpBtn.PostStateMachineEvent(isAnimationActive ? States.ON : States.OFF);
        }

        public void ProgresExperienceDoubleOffProgressAnim_On()
        {
            // Posts "on" to the plain bar's progress animation; no method here posts any other
            // event to it.
            _progresExperienceDoubleOffProgressAnim.StateMachine.PostEvent(new ParamEvent<FastString>(States.ON));
        }

        public void ProgresExperienceDoubleOnProgressAnim_On()
        {
            _progresExperienceDoubleOnProgressAnim.StateMachine.PostEvent(new ParamEvent<FastString>(States.ON));
        }

        public void UpdatePersonalOfferState(bool active)
        {
            // The sale time is refreshed only when the offer becomes active; hiding the button
            // leaves its old text in place.
            _personalOfferBtn.Visible = active;
            if (active)
            {
                UpdateSaleTime();
            }
        }

        /// <summary>
        /// The time left of the personal offer, never below zero.
        /// </summary>
        public void UpdateSaleTime()
        {
            // DateTime.Now is local time, so PersonalOfferEndTime has to be local too: an end 90
            // seconds ahead gives 90000 ms, an end already passed gives 0.
            var left = _gameSession.PersonalOfferEndTime - DateTime.Now;
            _saleTimeText.Text = Math.Max(0, left.TotalMilliseconds).ToTimeString();
        }

        /// <summary>
        /// The badge on the menu button counts unread messages while the menu is closed; the inbox
        /// item in the menu always shows the count.
        /// </summary>
        public void UpdateInbox(int unreadMessages, bool isMenuShown)
        {
            // With 3 unread and the menu closed, the badge and the inbox item both show "3"; with
            // the menu open the badge hides, and with 0 unread the badge hides and the item's text
            // is empty.
            _menuBadge.Visible = unreadMessages > 0 && !isMenuShown;
            // The badge text is updated even while the badge is hidden, so it is current when the
            // badge shows again.
            _menuBadgeText.Text = unreadMessages.ToCommaSeparatedString();
            _inboxCountText.Text = unreadMessages > 0 ? unreadMessages.ToCommaSeparatedString() : string.Empty;
        }

        public void FullScreenMenuPanel_RollUp()
        {
            // Roll up and full screen are the only two events this class posts to the full-screen
            // menu panel.
            _fullScreenMenuPanel.StateMachine.PostEvent(new ParamEvent<FastString>(States.ROLL_UP));
        }

        public void FullScreenMenuPanel_FullScreen()
        {
            _fullScreenMenuPanel.StateMachine.PostEvent(new ParamEvent<FastString>(States.FULL_SCREEN));
        }

        public void DoubleXpOnMaxBetIndicator_MaxBetRushPink()
        {
            // Pink and gray looks of the max bet indicator; whether it shows at all is set
            // separately through DoubleXpOnMaxBetIndicatorVisible.
            _doubleXpOnMaxBetIndicator.StateMachine.PostEvent(new ParamEvent<FastString>(States.MAX_BET_RUSH_PINK));
        }

        public void DoubleXpOnMaxBetIndicator_MaxBetRushGray()
        {
            _doubleXpOnMaxBetIndicator.StateMachine.PostEvent(new ParamEvent<FastString>(States.MAX_BET_RUSH_GRAY));
        }

        /// <summary>
        /// The jackpot bar hangs under the panel; its show button sits in the panel itself.
        /// </summary>
        public void AddJackpotTopPanel(SceneObject jackpotTopPanel, Button showButton)
        {
            Game.Marshal(() =>
            {
                // Any earlier jackpot bar is removed with the default removal mode, while the
                // button holder below keeps its removed children with DoNotDispose.
                _jackpotHolder.RemoveAllChildren();
                _jackpotHolder.AddChild(jackpotTopPanel);
                // The show button is taken from its current parent first, so once added below it
                // is never a child of two objects; a null button leaves the button holder as it
                // was.
                if (showButton != null && showButton.SceneParent != null)
                {
                    showButton.RemoveFromParent();
                }
                if (showButton != null)
                {
                    _jackpotShowButtonHolder.RemoveAllChildren(ComponentRemoveMode.DoNotDispose);
                    _jackpotShowButtonHolder.AddChild(showButton);
                }
            });
        }

        public void JackpotTopPanelAnimationShow()
        {
            _jackpotHolder.PostStateMachineEvent(States.SHOW);
        }

        public void JackpotTopPanelAnimationHide()
        {
            _jackpotHolder.PostStateMachineEvent(States.HIDE);
        }

        public void JackpotTopPanelChangeVilibility(bool visible)
        {
            // Hides or shows the bar and its show button together, without posting the show or
            // hide animation events.
            _jackpotHolder.Visible = visible;
            _jackpotShowButtonHolder.Visible = visible;
        }

        protected override void InitializeComponents()
        {
            // Falls back to the whole scene object when there is no "Root" child, so SwitchToState
            // still has something to post to.
            _root = _sceneObject.FindById<SceneObject>("Root") ?? _sceneObject;
            _coinsText = _sceneObject.FindById<TextSceneObject>("CoinsText");
            _levelText = _sceneObject.FindById<TextSceneObject>("LevelText");
            _progresExperienceDoubleOff = _sceneObject.FindById<ProgressBar>("ProgresExperienceDoubleOff");
            _progresExperienceDoubleOn = _sceneObject.FindById<ProgressBar>("ProgresExperienceDoubleOn");
            _progresExperienceDoubleOffProgressAnim = _progresExperienceDoubleOff.FindById<SceneObject>("ProgressAnim");
            _progresExperienceDoubleOnProgressAnim = _progresExperienceDoubleOn.FindById<SceneObject>("ProgressAnim");
            _backBtn = _sceneObject.FindById<Button>("BackBtn");
            _coinsBtn = _sceneObject.FindById<Button>("CoinsBtn");
            _buyCoinsBtn = _sceneObject.FindById<Button>("BuyCoinsBtn");
            _trsBtn = _sceneObject.FindById<Button>("TRSBtn");
            _personalOfferBtn = _sceneObject.FindById<Button>("PersonalOfferBtn");
            // The lookups from here on search inside objects found earlier, so the scene must keep
            // this nesting: the sale text in the offer button, the badge in the menu button, the
            // menu items in Menu and the full-screen buttons in FullScreenMenuPanel; a missing
            // parent stops initialization with a null reference.
            _saleTimeText = _personalOfferBtn.FindById<TextSceneObject>("SaleTimeText");
            _buyDoubleXpBtn = _sceneObject.FindById<Button>("BuyDoubleXpBtn");
            _doubleXpInfoBtn = _sceneObject.FindById<Button>("DoubleXpInfoBtn");
            _menuButton = _sceneObject.FindById<Button>("MenuButton");
            _menuBadge = _menuButton.FindById<SceneObject>("Badge");
            _menuBadgeText = _menuBadge.FindById<TextSceneObject>("BadgeText");
            _menu = _sceneObject.FindById<SceneObject>("Menu");
            _optionsBtn = _menu.FindById<Button>("OptionsBtn");
            _aboutBtn = _menu.FindById<Button>("AboutBtn");
            _rateUsBtn = _menu.FindById<Button>("RateUsBtn");
            _inboxBtn = _menu.FindById<Button>("InboxBtn");
            _inboxCountText = _inboxBtn.FindById<TextSceneObject>("CountText");
            _fullScreenMenuPanel = _sceneObject.FindById<SceneObject>("FullScreenMenuPanel");
            _fullScreenMenuPanelMenuButton = _fullScreenMenuPanel.FindById<Button>("MenuButton");
            _fullScreenBtn = _fullScreenMenuPanel.FindById<Button>("FullScreenBtn");
            _doubleXpTooltip = _sceneObject.FindById<SceneObject>("DoubleXpTooltip");
            _doubleXpOnMaxBetIndicator = _sceneObject.FindById<Button>("DoubleXpOnMaxBetIndicator");
            _doubleXpOnMaxBetTooltip = _sceneObject.FindById<SceneObject>("DoubleXpOnMaxBetTooltip");
            _depositBoxWidget = _sceneObject.FindById<SceneObject>("DepositBoxWidget");
            _depositBoxInitialTooltip = _sceneObject.FindById<SceneObject>("DepositBoxInitialTooltip");
            _jackpotHolder = _sceneObject.FindById<SceneObject>("JackpotHolder");
            _jackpotShowButtonHolder = _sceneObject.FindById<SceneObject>("JackpotShowButtonHolder");
            base.InitializeComponents();
        }
    }
}
