/*
 * Runs a compensation minigame in which a horizontal reel of win-type items scrolls under a slot,
 * stops on the won item, and then a popup reports the compensation. A caller first calls
 * InitializeReel with the reel values and the win; it builds the reel and works out where the reel
 * stops. When the slot machine enters its "spin" state, RunReel animates the reel for that state's
 * duration. When the scene enters "close_compensation_minigame", OnMinigameFinished either ends at
 * once or fills in and shows the popup, and the collect button later hides it and raises
 * MinigameFinished. The second part binds scene objects by id and wraps state-machine events as
 * named methods.
 */
namespace BrivaRix.Common.Screens.Jackpot {
    using System;
    using System.Threading.Tasks;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Content;
    using Evtero.Events;
    using Evtero.Scene;
    using Evtero.SceneV2.Widgets;
    using Evtero.States;
    using Slots.Common.Utils;
    using BrivaRix.Common.Screens.Popups;
    using BrivaRix.Common.Managers.Jackpot;
    using BrivaRix.Common.Utils;
    using BrivaRix.Common.Widgets;

    [SceneResource(SCENE_FOLDER + "/" + SCENE_NAME, ScreenConstructor.SharedCM)]
    public partial class CompensationMinigameScreen : Screen, IDisposable {
        private const string SCENE_FOLDER = "Jackpot/CompensationMinigame";
        private const string SCENE_NAME = "scene.object";
        /// <summary>
        /// Target number of items in the reel; the random filler in InitializeReel makes up the gap
        /// between the length of reelValues and this count.
        /// </summary>
        private const int MAX_REEL_ITEM_COUNTS = 100;

        private readonly Game _game;
        private ResourceHelper _resourceHelper;
        private LinearLayout _reel;
        /// <summary>
        /// Scroll distance at which the reel stops with the win item in view; InitializeReel sets
        /// it and RunReel uses it as the end value.
        /// </summary>
        private int _winItemPosition;
        /// <summary>
        /// Read from the "spin" state's enter action, so the reel scroll lasts exactly as long as
        /// that animation.
        /// </summary>
        private float _spinDuration;
        private readonly Animator _reelAnimator = new Animator();
        /// <summary>
        /// A value of 1 means no item has been measured yet; AddObjectToReel replaces it with the
        /// width of the first item it loads, and InitializeReel divides by it.
        /// </summary>
        private int _reelItemSize = 1;
        /// <summary>
        /// Set by InitializeReel and read by OnMinigameFinished, so InitializeReel has to run
        /// before the close state is reached.
        /// </summary>
        private JackpotWinInfo _winInfo;
        
        /// <summary>
        /// Raised when the minigame ends, either directly from OnMinigameFinished or after the
        /// popup's hide animation; Dispose clears it.
        /// </summary>
        public Action MinigameFinished;

        /// <summary>
        /// OnMinigameFinished reassigns this pair to the show and hide events of the win tier, and
        /// OnCloseBtnClicked calls the hide half.
        /// </summary>
        public Action ShowWinLable;
        public Action HideWinLable;

        public CompensationMinigameScreen(IHierarchicContentManager contentManager, Game game)
            : base(SCENE_FOLDER, SCENE_NAME, contentManager) {
            _game = game;
        }

        protected override void OnInitialized() {
            // Needs _sceneBuilder; LoadWinObject loads every reel item through the helper created
            // here.
            InitResourceHelper();
            _reel = new LinearLayout(_game, ContentManager, LinearLayout.Direction.Horizontal);
            var state = _slotMachine.StateMachine.FindStateById(FastString.Make("spin"));
            // Entering the spin state starts the scroll; the handler is async void, so it returns
            // to the state machine at its first await while the reel keeps moving.
            state.EnterAction.Beginning += () => { OnMinigameInitialized(); };
            _spinDuration = state.EnterAction.Duration;
            state = _sceneObject.StateMachine.FindStateById(FastString.Make("close_compensation_minigame"));
            state.EnterAction.Done += () => { OnMinigameFinished(); };
            _collectButton.Clicked += OnCloseBtnClicked;
        }

        private void OnCloseBtnClicked() {
            HideWinLable();
            CompensationPopup_Hide();
            // Removing and then adding keeps a single OnPopupHideDone handler however often the
            // button is clicked, so each hide raises MinigameFinished once.
            var state = _compensationPopup.StateMachine.FindStateById(FastString.Make("hide"));
            state.EnterAction.Done -= OnPopupHideDone;
            state.EnterAction.Done += OnPopupHideDone;
        }

        private void OnPopupHideDone() {
            MinigameFinished.SafeInvoke();
        }

        private void OnMinigameFinished() {
            // Empty and x25 wins skip the popup and the win label and end the minigame straight
            // away.
            if (_winInfo.WinType == WinType.Empty || _winInfo.WinType == WinType.x25) {
                MinigameFinished.SafeInvoke();
                return;
            }
            // The multiplier shown in the summary text, for example an amount of 500
            // over a value of 100 gives 5.
            double multiplier = _winInfo.WinAmount/_winInfo.WinValue;
            _compenationAmount.Text = _winInfo.WinAmount.ToCommaSeparatedString();
            // The text's current content serves as the format template: {0} receives the win
            // value, {1} the multiplier and {2} the win amount.
            _totalWinAmount.Text = string.Format(_totalWinAmount.Text,
                                                 _winInfo.WinValue.ToCommaSeparatedString(),
                                                 multiplier.ToCommaSeparatedString(), _winInfo.WinAmount.ToCommaSeparatedString());
            // Chooses the label tier: x01 to x03 use the sweet events, x05 and x07 the awesome
            // ones, and x10 to x15 the fantastic ones. The pair is kept in the delegates so that
            // the close button hides the same label that was shown.
            switch (_winInfo.WinType) {
                case WinType.x01:
                case WinType.x02:
                case WinType.x03:
                    ShowWinLable = CompensationPopup_SweetShow;
                    HideWinLable = CompensationPopup_SweetHide;
                    break;
                case WinType.x05:
                case WinType.x07:
                    ShowWinLable = CompensationPopup_AwesomeShow;
                    HideWinLable = CompensationPopup_AwesomeHide;
                    break;
                case WinType.x10:
                case WinType.x12:
                case WinType.x15:
                    ShowWinLable = CompensationPopup_FantasticShow;
                    HideWinLable = CompensationPopup_FantacticHide;
                    break;
            }
            ShowWinLable();
            CompensationPopup_Show();
        }

        private async void OnMinigameInitialized() {
            await RunReel();
        }

        /// <summary>
        /// Builds the reel in three runs: the first half of reelValues, then random filler, then
        /// the second half with the win item placed so it ends up centred in the slot. For an even
        /// length, the reel holds MAX_REEL_ITEM_COUNTS items. After layout, the method computes the
        /// stop offset and attaches the reel to the slot.
        /// </summary>
        public void InitializeReel(JackpotWinInfo[] reelValues, JackpotWinInfo winInfo) {
            _winInfo = winInfo;
            // Integer division: with 8 values, this adds indices 0 to 3.
            for (var layer = 0; layer < (reelValues.Length / 2); layer++) {
                AddObjectToReel(reelValues[layer].WinType.ToString());
            }
            var winLabels = Enum.GetNames(typeof(WinType));
            var random = new Random();
            for (var layer = 0; layer < (MAX_REEL_ITEM_COUNTS - reelValues.Length); layer++) {
                // Random.Next excludes its upper bound, so the last name of WinType is never drawn
                // as filler.
                var labelIndex = random.Next(0, winLabels.Length - 1);
                AddObjectToReel(winLabels[labelIndex]);
            }

            // Number of items that fit across the slot; for example, a slot 600 wide with items
            // 120 wide shows 5.
            var reelLayerCount = _slot.Model.Size.Width / _reelItemSize;
            // With 8 values this is 4, the index right after the last one the first loop added.
            var startIndex = (int)Math.Round((double)reelValues.Length / 2);
            // With 10 values and 5 visible items, endIndex is 8, so layer 7 receives the win item
            // and layers 8 and 9 follow it. Once the reel is scrolled to its end, the win item is
            // the middle of the five visible items.
            var endIndex = reelValues.Length - reelLayerCount / 2;
            for (var layer = startIndex; layer < reelValues.Length; layer++) {
                if (layer == endIndex - 1) {
                    // An x25 win shows the JP item on the reel instead of an x25 item.
                    if (winInfo.WinType == WinType.x25) {
                        AddObjectToReel(WinType.JP.ToString());
                    } else {
                        AddObjectToReel(winInfo.WinType.ToString());
                    }
                }
                else {
                    AddObjectToReel(reelValues[layer].WinType.ToString());
                }
            }
            _reel.Layout();
            // Offset that brings the last reelLayerCount items into the slot: 100 items 120 wide
            // make 12000, and subtracting 5 × 120 gives 11400.
            _winItemPosition = _reel.Model.Size.Width - (reelLayerCount * _reelItemSize);
            _slot.AddChild(_reel);
        }

        private void AddObjectToReel(string name) {
            // Loading and adding the item run through ContextMarshaller on the game's context.
            ContextMarshaller.Marshal(_game, () => {
                var winObject = LoadWinObject(name);
                if (_reelItemSize == 1) {
                    _reelItemSize = winObject.Model.Size.Width;
                }
                _reel.Add(winObject);
            });
        }

        /// <summary>
        /// Tweens from the reel's current X to _winItemPosition over _spinDuration with a sine
        /// ease-in-out. The value is negated when applied, so the reel slides left as the tween
        /// advances.
        /// </summary>
        public async Task RunReel() {
            await _reelAnimator.CustomInterpolationAsync(_spinDuration, _reel.Model.Position.X, _winItemPosition, 
                x => _reel.Model.Position = new Vector2D(-x, _reel.Model.Position.Y), MathHelper.LinearInterpolation, Tweeners.Sine.EaseInOut);
        }

        private SceneObject LoadWinObject(string type) {
            // Each win type has its own scene file named after the type, holding an object with
            // the same id; for example, "x05" loads "x05.object" and takes the object "x05" from
            // it.
            var container = _resourceHelper.LoadScene(type + ".object");
            var result = container.FindById<SceneObject>(type);
            // Detaching with PreserveState frees the item from its loaded container so the reel
            // can take it as a child.
            container.RemoveChild(result, ComponentRemoveMode.PreserveState);
            return result;
        }

        private void InitResourceHelper() {
            _resourceHelper = new ResourceHelper(ContentManager, _sceneBuilder);
        }

        public override bool OnNavigateBack() {
            return true;
        }

        protected override void Dispose(bool disposing) {
            // Disposes every reel item and its children before the reel reference is dropped.
            if (_reel != null) {
                _reel.RemoveAllChildren(ComponentRemoveMode.DisposeTopDownToAllChildren);
            }            
            _reelAnimator.DisposeIfNotNull();
            _reel = null;
            _resourceHelper = null;
            MinigameFinished = null;
            // The screen's content manager is disposed along with the screen.
            ContentManager.DisposeIfNotNull();
        }
    }

    public partial class CompensationMinigameScreen {
        /// <summary>
        /// Scene objects bound by id in InitializeComponents; they stay null until it runs.
        /// </summary>
        protected SceneObject _sounds;
        protected SceneObject _compensationPopup;
        protected SceneObject _slotMachine;
        protected TextSceneObject _compenationAmount;
        protected Button _collectButton;
        protected TextSceneObject _totalWinAmount;
        protected SceneObject _slot;

        /// <summary>
        /// Passes only SCENE_NAME to the base and takes no Game, so _game keeps its default value.
        /// </summary>
        public CompensationMinigameScreen(IContentManager contentManager)
        : base(contentManager, SCENE_NAME) {
        }

        //Sounds.StateMachine
        public void Sounds_VoiceOverOn() {
            // Each wrapper posts one named event to a state machine and does nothing else; the
            // event names have to match the ones the scene defines.
            _sounds.StateMachine.PostEvent(new ParamEvent<FastString>("voice_over_on"));
        }

        //Sounds.StateMachine
        public void Sounds_Init1() {
            _sounds.StateMachine.PostEvent(new ParamEvent<FastString>("init1"));
        }

        //Sounds.StateMachine
        public void Sounds_VoiceOverOff() {
            _sounds.StateMachine.PostEvent(new ParamEvent<FastString>("voice_over_off"));
        }

        //Sounds.StateMachine
        public void Sounds_NumbersExplodeOff() {
            _sounds.StateMachine.PostEvent(new ParamEvent<FastString>("numbers_explode_off"));
        }

        //Sounds.StateMachine
        public void Sounds_Init5() {
            _sounds.StateMachine.PostEvent(new ParamEvent<FastString>("init5"));
        }

        //Sounds.StateMachine
        public void Sounds_NumbersExplodeOn() {
            _sounds.StateMachine.PostEvent(new ParamEvent<FastString>("numbers_explode_on"));
        }

        //Sounds.StateMachine
        public void Sounds_End() {
            _sounds.StateMachine.PostEvent(new ParamEvent<FastString>("end"));
        }

        //Sounds.StateMachine
        public void Sounds_Init2() {
            _sounds.StateMachine.PostEvent(new ParamEvent<FastString>("init2"));
        }

        //Sounds.StateMachine
        public void Sounds_ElementsOff() {
            _sounds.StateMachine.PostEvent(new ParamEvent<FastString>("elements_off"));
        }

        //Sounds.StateMachine
        public void Sounds_ElementsOn() {
            _sounds.StateMachine.PostEvent(new ParamEvent<FastString>("elements_on"));
        }

        //Sounds.StateMachine
        public void Sounds_Init3() {
            _sounds.StateMachine.PostEvent(new ParamEvent<FastString>("init3"));
        }

        //Sounds.StateMachine
        public void Sounds_NumbersMoveOn() {
            _sounds.StateMachine.PostEvent(new ParamEvent<FastString>("numbers_move_on"));
        }

        //Sounds.StateMachine
        public void Sounds_Init4() {
            _sounds.StateMachine.PostEvent(new ParamEvent<FastString>("init4"));
        }

        //Sounds.StateMachine
        public void Sounds_NumbersMoveOff() {
            _sounds.StateMachine.PostEvent(new ParamEvent<FastString>("numbers_move_off"));
        }

        //CompensationPopup.StateMachine
        public void CompensationPopup_Init() {
            // These drive the popup's own state machine: OnMinigameFinished uses "show" and the
            // tier events, and OnCloseBtnClicked uses "hide".
            _compensationPopup.StateMachine.PostEvent(new ParamEvent<FastString>("init"));
        }

        //CompensationPopup.StateMachine
        public void CompensationPopup_Hide() {
            _compensationPopup.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
        }

        //CompensationPopup.StateMachine
        public void CompensationPopup_CloseCompensationPopup() {
            _compensationPopup.StateMachine.PostEvent(new ParamEvent<FastString>("close_compensation_popup"));
        }

        //CompensationPopup.StateMachine
        public void CompensationPopup_Show() {
            _compensationPopup.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
        }

        //CompensationPopup.StateMachine
        public void CompensationPopup_SweetHide() {
            _compensationPopup.StateMachine.PostEvent(new ParamEvent<FastString>("sweet_hide"));
        }

        //CompensationPopup.StateMachine
        public void CompensationPopup_SweetShow() {
            _compensationPopup.StateMachine.PostEvent(new ParamEvent<FastString>("sweet_show"));
        }

        //CompensationPopup.StateMachine
        public void CompensationPopup_FantacticHide() {
            _compensationPopup.StateMachine.PostEvent(new ParamEvent<FastString>("fantactic_hide"));
        }

        //CompensationPopup.StateMachine
        public void CompensationPopup_AwesomeHide() {
            _compensationPopup.StateMachine.PostEvent(new ParamEvent<FastString>("awesome_hide"));
        }

        //CompensationPopup.StateMachine
        public void CompensationPopup_AwesomeShow() {
            _compensationPopup.StateMachine.PostEvent(new ParamEvent<FastString>("awesome_show"));
        }

        //CompensationPopup.StateMachine
        public void CompensationPopup_FantasticShow() {
            _compensationPopup.StateMachine.PostEvent(new ParamEvent<FastString>("fantastic_show"));
        }

        //SlotMachine.StateMachine
        public void SlotMachine_Hide() {
            _slotMachine.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
        }

        //SlotMachine.StateMachine
        public void SlotMachine_Init() {
            _slotMachine.StateMachine.PostEvent(new ParamEvent<FastString>("init"));
        }

        //SlotMachine.StateMachine
        public void SlotMachine_Spin() {
            // Entering the "spin" state is what starts RunReel, through the handler registered in
            // OnInitialized.
            _slotMachine.StateMachine.PostEvent(new ParamEvent<FastString>("spin"));
        }

        //SlotMachine.StateMachine
        public void SlotMachine_SpinStop() {
            _slotMachine.StateMachine.PostEvent(new ParamEvent<FastString>("spin_stop"));
        }

        protected override void InitializeComponents() {
            //Find components
            _sounds = _sceneObject.FindById<SceneObject>("sounds");
            _compensationPopup = _sceneObject.FindById<SceneObject>("compensationPopup");
            _slotMachine = _sceneObject.FindById<SceneObject>("slotMachine");
            // The popup's text and button are looked up inside the popup, and the slot inside the
            // slot machine, so the parents have to be found first.
            _compenationAmount = _compensationPopup.FindById<TextSceneObject>("compenationAmount");
            _collectButton = _compensationPopup.FindById<Button>("collectButton");
            _totalWinAmount = _compensationPopup.FindById<TextSceneObject>("totalWinAmount");
            _slot = _slotMachine.FindById<SceneObject>("slot");
            
            // Runs after every field is bound.
            base.InitializeComponents();
        }
    }
}
