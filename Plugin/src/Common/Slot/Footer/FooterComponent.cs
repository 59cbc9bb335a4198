/*
 * Drives the slot's bottom bar. It builds a footer scene from content and wraps it in a
 * SpinStopFooter, then attaches it to the game scene. It keeps the bet, lines, balance, win and
 * spin-button state in step with game events. BaseFooterComponent handles loading, the starting
 * bet and line values, and the spin gate exposed through CanSpin. FooterComponent and its
 * subclasses receive events through IListener handlers and move the footer between idle and busy
 * spin and stop states. The shared _skipIdle flag marks a pending scatter, free-spin, bonus or
 * re-spin sequence, so the stop and popup handlers keep the button busy instead of idling it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Events;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Evtero.Storage;
using static Plugin.Common.Slot.Events.BetEvents;
using static Plugin.Common.Slot.Events.ReelsEvents;
using static Plugin.Common.Slot.Events.SlotEvents;
using Plugin.Common.Slot.Components;
using static Plugin.Common.Slot.Events.FooterEvents;
using Plugin.Common.Slot.Slot;
using Plugin.VideoSlot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;
using Slots.Common.Utils;
using Event = Evtero.Events.Event;
using Slots.Common.Events;
using Plugin.Common.Slot.Common;
using Plugin.Common.Slot.Footer.AutoSpin;

namespace Plugin.Common.Slot.Footer
{
    /// <summary>
    /// Lifecycle base for the footer. Load builds the scenes and the footer, and must run before
    /// Initialize, which reads _footer. Initialize fills in bet and line values. Subscribe and
    /// Unsubscribe wire the Dos button and the auto-spin panel. Unload and Dispose release what
    /// Load created.
    /// </summary>
    public class BaseFooterComponent : ListenerSlotComponent
    {
        /// <summary>
        /// Stays null unless the footer scene had to be loaded from the game.zip archive. Once set,
        /// later scene loads reuse it instead of the context's manager, and Unload disposes it.
        /// </summary>
        private IContentManager _contentManager;
        protected SpinStopFooter _footer;
        /// <summary>
        /// Line-count granularity. Any value above 1 makes Initialize round the current line count
        /// down to a multiple of it.
        /// </summary>
        readonly protected int _stepLines = 1;
        protected GameSession _gameSession;
        /// <summary>
        /// Created only when the response wrapper enables auto spin. Otherwise it stays null, which
        /// the null checks in Subscribe and Unsubscribe rely on.
        /// </summary>
        protected AutoSpinPanelController _autoSpinPanelPanelController;
        protected ResponseWrapper _responseWrapper;

        /// <summary>
        /// Starts with an empty handler, so raising the event works even when nothing has
        /// subscribed.
        /// </summary>
        public event Action DosButtonPressed = () => { };

        public SpinStopFooter Footer
        {
            get { return _footer; }
        }

        /// <summary>
        /// Spin gate read by CanSpin. It starts as TryMaxSpin(true) and is replaced by
        /// TryMaxSpin(false) the first time the max-bet prompt path is reached.
        /// </summary>
        protected Func<bool> CanSpinFunc;


        protected Button _DosButton;

        /// <summary>
        /// CreateFooter reads this flag once during Load. Changing IsMaxBetMode afterwards affects
        /// TryMaxSpin but not the footer already built.
        /// </summary>
        private bool _isMaxBetMode = false;

        /// <summary>
        /// Bet manager captured in Initialize. TryMaxSpin compares its TotalFeatureValue against
        /// the session balance, so CanSpin in max-bet mode needs Initialize to have run.
        /// </summary>
        private GameFeatureManager _featureManager;

        private void DosButtonPressedWrapper()
        {
            if (DosButtonPressed != null)
            {
                DosButtonPressed();
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so CanSpinFunc is set on both
        /// construction paths before the step is stored.
        /// </summary>
        public BaseFooterComponent(int stepLines)
            : this()
        {
            _stepLines = stepLines;

        }

        public BaseFooterComponent()
        {
            CanSpinFunc = () => TryMaxSpin(true);
        }

        public void SetFreeSpinsMode(bool enable)
        {
            _footer.SetFreeSpinMode(enable);
        }

        /// <summary>
        /// Order matters here. The Dos button is moved into the footer scene before SpinStopFooter
        /// wraps that scene. The auto-spin panel view is then looked up under the "SpinsPanel" node
        /// of that same scene.
        /// </summary>
        public override void Load(LoadContext context)
        {
            _gameSession = context.GameSession;
            _responseWrapper = context.ResponseWrapper;

            var footerScene = CreateFooterSceneObject(context);
            AddDosButtonToFooter(footerScene, context);

            _footer = CreateFooter(context, footerScene);
            // Publishes the footer scene on the shared machine environment and registers it for
            // ticking before the footer is loaded and shown.
            MachineEnvironment.FooterScene = _footer.Scene;
            MachineEnvironment.Tickable.AddChild(_footer.Scene);

            if (_responseWrapper.AutoSpinEnabled)
            {
                var view = AutoSpinPanelViewHelper.CreateAutoSpinPanelView(footerScene.FindById<SceneObject>("SpinsPanel"), MachineEnvironment.EventAggregator);
                _autoSpinPanelPanelController = new AutoSpinPanelController(view);
            }

            _footer.Load();
            _footer.Scene.DrawOrder = 2;

            _footer.ToIdleSpin();

            // SynchronizationContext.Send runs the delegate synchronously on the game thread. The
            // footer is therefore part of the game scene before Load goes on to hide the Dos
            // button.
            context.Game.Platform.GameThreadEnvironment.SynchronizationContext.Send((obj) =>
                                                                                        {
                                                                                            context.GameScene.AddChild(_footer.Scene);
                                                                                        }, null);

            // The Dos button starts hidden and untouchable. Only a DosAvailabilityEvent with
            // IsDosAvailable set brings it back.
            HideDosButton();
        }

        /// <summary>
        /// Unloads the footer and then disposes the content manager only if the archive fallback
        /// created one. The context's own manager is never disposed here.
        /// </summary>
        public override void Unload(LoadContext context)
        {
            if (_footer != null)
            {
                _footer.Unload();

                if (_contentManager != null)
                {
                    _contentManager.Dispose();
                }
            }
        }

        public override void Subscribe()
        {
            if (_DosButton != null)
            {
                _DosButton.Clicked += DosButtonPressedWrapper;
            }

            if (_autoSpinPanelPanelController != null)
            {
                MachineEnvironment.EventAggregator.AddListener(_autoSpinPanelPanelController);
            }

            base.Subscribe();
        }

        public override void Unsubscribe()
        {
            if (_DosButton != null)
            {
                _DosButton.Clicked -= DosButtonPressedWrapper;
            }

            if (_autoSpinPanelPanelController != null)
            {
                MachineEnvironment.EventAggregator.RemoveListener(_autoSpinPanelPanelController);
            }

            base.Unsubscribe();
        }

        /// <summary>
        /// Pushes the current win reset, total bet, bet, line count and balance into the footer. It
        /// needs Load to have created _footer, and it takes _gameSession from the machine
        /// environment rather than the load context.
        /// </summary>
        public override void Initialize()
        {
            _gameSession = MachineEnvironment.GameSession;
            var featureManager = MachineEnvironment.BetManager;
            _footer.ResetWin();
            _featureManager = featureManager;
            _footer.SetTotalBet(featureManager.TotalFeatureValue);
            _footer.SetBet(featureManager.FeatureValue);

            // Example with stepLines 5 and 23 lines: step is 3, giving 20 lines. With only 3 lines
            // the result is 0, so the bet manager's maximum line count is used instead.
            if (_stepLines > 1)
            {
                var linesCount = featureManager.LinesCount;
                var step = linesCount % _stepLines;
                linesCount -= step;
                featureManager.LineStep = _stepLines;
                if (linesCount == 0)
                {
                    linesCount = featureManager.MaxLinesCount;
                }
                featureManager.SetLinesCount(linesCount);
            }
            _footer.SetLinesCount(featureManager.LinesCount);
            _footer.SetBalance(_gameSession.CurrentCoins);
        }

        public virtual void FixIndicatorPosition(Vector2D offset)
        {
            _footer.MoveIndicator(offset);
        }

        /// <summary>
        /// Each read runs the current gate. In max-bet mode a single read can therefore show a
        /// footer info message and bump the session's prompt counter.
        /// </summary>
        public virtual bool CanSpin
        {
            get
            {
                return CanSpinFunc();
            }
        }

        public bool IsMaxBetMode
        {
            set
            {
                _isMaxBetMode = value;
            }
            get
            {
                return _isMaxBetMode;
            }

        }

        /// <summary>
        /// Clears touchability as well as visibility, so the hidden button cannot be tapped.
        /// Requires Load to have set _DosButton.
        /// </summary>
        public void HideDosButton()
        {
            _DosButton.Visible = false;
            _DosButton.IsTouchable = false;
        }

        public void ShowDosButton()
        {
            _DosButton.Visible = true;
            _DosButton.IsTouchable = true;
            _DosButton.StateMachine.PostEvent(new ParamEvent<FastString>("init"));
        }

        /// <summary>
        /// Decides whether a spin may start. Free spins and re-spins always block it. In max-bet
        /// mode, while the session has shown the prompt fewer than 3 times, a balance below the
        /// total bet shows "outOfMoney" and blocks. On the first such call the "show" prompt is
        /// offered instead; outside these cases the spin is allowed.
        /// </summary>
        protected virtual bool TryMaxSpin(bool isFirstTime)
        {
            if (_footer.IsFreeSpins || _footer.IsReSpins)
            {
                return false;
            }

            if (IsMaxBetMode && _gameSession.CountMaxBetInfoDisplayed < 3)
            {
                if (_gameSession.CurrentCoins < _featureManager.TotalFeatureValue)
                {
                    _footer.ShowInfoMessage("outOfMoney", false);
                    return false;
                }
                if (isFirstTime)
                {
                    // After this swap, later CanSpin reads pass false and skip the prompt. The
                    // balance check above still applies on every read while the counter is below
                    // 3.
                    CanSpinFunc = () => TryMaxSpin(false);

                    bool resultInformShow = _footer.ShowInfoMessage("show", false);
                    if (resultInformShow) _gameSession.CountMaxBetInfoDisplayed++;

                    // If the prompt appeared, the counter grows and this spin is held back by
                    // returning false. If the footer did not show it, true is returned and the
                    // spin goes ahead.
                    return !resultInformShow;
                }
            }

            return true;
        }

        protected virtual SpinStopFooter CreateFooter(LoadContext context, SceneObject standardFooterScene)
        {
            return new SpinStopFooter(standardFooterScene, context.ResponseWrapper.AutoSpinEnabled, _isMaxBetMode, context.EventAggregator);
        }

        /// <summary>
        /// Tries up to three sources in order. First the iPad footer (on iPad only), then the
        /// default footer from the current content manager, then the default footer from game.zip
        /// in asset storage. A null SceneResource at each step means the next source is tried.
        /// </summary>
        protected virtual SceneObject CreateFooterSceneObject(LoadContext context)
        {
            DeviceScreen deviceScreen = ((SlotsGame)context.Scene.Game).DeviceScreen;

            IContentManager contentManager = _contentManager ?? context.ContentManager;
            SceneResource sceneResource = null;
            if (deviceScreen.IsIPad)
            {
                sceneResource = LoadSceneResource(contentManager, deviceScreen, "slot/footer_iPad/scene{0}.object");
            }

            // for IPad failed, try load default Iphone scene
            if (sceneResource == null)
            {
                sceneResource = LoadSceneResource(contentManager, deviceScreen, "slot/footer/scene{0}.object");
            }

            // now change content manager to the game archive
            if (sceneResource == null)
            {
                // The archive-backed manager is stored in _contentManager. Unload disposes it, and
                // CreateDosSceneObject picks it up instead of the context's manager.
                contentManager = _contentManager = new HierarchicContentManager(context.Scene.Game, new ZipFileStorage(ZipFile.CreateZipFile(context.Scene.Game.Platform.FileSystem.AssetStorage, "game.zip", false), string.Empty));
                sceneResource = LoadSceneResource(contentManager, deviceScreen, "slot/footer/scene{0}.object");
            }

            return new SceneBuilder(context.Scene.Game, contentManager).BuildSceneObject<SceneObject>("root", sceneResource);
        }

        /// <summary>
        /// Uses the same fallback as the footer, but loads scene{0}.object at the content root and
        /// has no iPad variant. An archive manager created here stays local and does not replace
        /// _contentManager.
        /// </summary>
        protected SceneObject CreateDosSceneObject(LoadContext context)
        {
            DeviceScreen deviceScreen = ((SlotsGame)context.Scene.Game).DeviceScreen;
            IContentManager contentManager = _contentManager ?? context.ContentManager;
            SceneResource sceneResource = LoadSceneResource(contentManager, deviceScreen, "scene{0}.object");

            // now change content manager to the game archive
            if (sceneResource == null)
            {
                contentManager = new HierarchicContentManager(context.Scene.Game, new ZipFileStorage(ZipFile.CreateZipFile(context.Scene.Game.Platform.FileSystem.AssetStorage, "game.zip", false), string.Empty));
                sceneResource = LoadSceneResource(contentManager, deviceScreen, "scene{0}.object");
            }

            return new SceneBuilder(context.Scene.Game, contentManager).BuildSceneObject<SceneObject>("root", sceneResource);
        }

        /// <summary>
        /// Takes only the "DosBtn" button out of the scene built by CreateDosSceneObject. The
        /// button is detached from that scene's parent with Deletion mode before being added to the
        /// footer scene.
        /// </summary>
        private void AddDosButtonToFooter(SceneObject footerScene, LoadContext context)
        {
            var scene = CreateDosSceneObject(context);

            _DosButton = scene.FindById<Button>("DosBtn");
            _DosButton.DrawOrder = 1000;
            _DosButton.SceneParent.RemoveChild(_DosButton, ComponentRemoveMode.Deletion);

            footerScene.AddChild(_DosButton);
        }

        /// <summary>
        /// DeviceScreen.CreateAspectSpecificName builds the per-screen name from the path
        /// containing {0}. A null result is what makes callers fall back to the next source.
        /// </summary>
        private SceneResource LoadSceneResource(IContentManager contentManager, DeviceScreen deviceScreen, string resourceLocation)
        {
            return contentManager.Load<SceneResource>(deviceScreen.CreateAspectSpecificName(resourceLocation));
        }

        /// <summary>
        /// Nulls _footer after disposing it, so a later Unload or a second Dispose skips the
        /// footer.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (_footer != null)
            {
                _footer.Dispose();
                _footer = null;
            }
        }
    }

    /// <summary>
    /// SpinStopFooter that always passes true for the max-bet flag. It mirrors spin-state changes
    /// and the free-spin counter onto extra spin buttons and text objects added after construction.
    /// </summary>
    class CustomFooter : SpinStopFooter
    {
        private readonly List<SpinButtons.SpinButtonView> _customSpinButtons = new List<SpinButtons.SpinButtonView>();

        private readonly List<TextSceneObject> _customFreeSpinsCounters = new List<TextSceneObject>();

        public CustomFooter(SceneObject footerSceneObject, bool autoSpinEnabled, IEventAggregator eventAggregator)
            : base(footerSceneObject, autoSpinEnabled, true, eventAggregator)
        {
        }

        public void AddSpinButton(SceneObject scene)
        {
            // Scenes that yield no spin button view are ignored. Added buttons raise the footer's
            // own DoClick, so they act like the built-in spin button.
            var spinButtonView = SpinButtons.SpinButtonViewHelper.CreateSpinButtonView(scene);
            if (spinButtonView != null)
            {
                spinButtonView.Click += DoClick;
                _customSpinButtons.Add(spinButtonView);
            }
        }

        public void AddFreeSpinsCounter(TextSceneObject freeSpinsCounter)
        {
            _customFreeSpinsCounters.Add(freeSpinsCounter);
        }

        /// <summary>
        /// Each state override runs the base transition first. It then applies the matching enabled
        /// or disabled spin or stop state to every added button.
        /// </summary>
        public override void ToIdleSpin()
        {
            base.ToIdleSpin();
            foreach (var button in _customSpinButtons)
            {
                button.ToEnabledSpin();
            }
        }

        public override void ToBusySpin()
        {
            base.ToBusySpin();
            foreach (var button in _customSpinButtons)
            {
                button.ToDisabledSpin();
            }
        }

        public override void ToIdleStop()
        {
            base.ToIdleStop();
            foreach (var button in _customSpinButtons)
            {
                button.ToEnabledStop();
            }
        }

        public override void ToBusyStop()
        {
            base.ToBusyStop();
            foreach (var button in _customSpinButtons)
            {
                button.ToDisabledStop();
            }
        }

        public override void SetFreeSpinsCounter(int counter, long totalFreeSpins, int increasingFreeSpinMultiplier = 1)
        {
            base.SetFreeSpinsCounter(counter, totalFreeSpins, increasingFreeSpinMultiplier);
            foreach (var freeSpinsCounter in _customFreeSpinsCounters)
            {
                // Added counters show only the current count, not the total or the multiplier
                // passed to the base.
                freeSpinsCounter.TextLineRenderer.Text = counter.ToString();
            }
        }
    }

    /// <summary>
    /// Maps game events onto footer state. Result events for scatter, free spins and bonus set
    /// _skipIdle, and Stop then leaves the button busy and clears the flag. Decelerate also clears
    /// the flag, so only a flag set after Decelerate survives to Stop.
    /// </summary>
    public class FooterComponent : BaseFooterComponent, IListener<LinesChanged>, IListener<BetChanged>,
                                   IListener<BetAndLinesChanged>, IListener<PopupIsOpened>, IListener<PopupIsClosed>, IListener<OutOfCoins>,
                                   IListener<Plugin.Common.Slot.Events.SlotEvents.Win>, IListener<ScatterInResult>, IListener<ScatterIsFinished>, IListener<ScatterIsStarted>,
                                   IListener<FreeSpinInResult>, IListener<UpdateCount>, IListener<Recovery>,
                                   IListener<Start>, IListener<End>, IListener<StartGiftAfterOrdinary>,
                                   IListener<ReelsEngine.EventArgs.GiftSpins.Recovery>,
                                   IListener<BonusInResult>, IListener<Plugin.Common.Slot.Events.AutoSpinEvents.Start>,
                                   IListener<Plugin.Common.Slot.Events.AutoSpinEvents.End>, IListener<Plugin.Common.Slot.Events.AutoSpinEvents.Resume>, IListener<Accelerate>,
                                   IListener<Decelerate>, IListener<Stop>, IListener<StopPressed>, IListener<FooterModeEvent>,
                                   IListener<DosAvailabilityEvent>,IListener<Plugin.Common.Slot.Events.SkipEvents.Enabled>,
                                   IListener<Plugin.Common.Slot.Events.SkipEvents.Disabled>
    {
        /// <summary>
        /// True while a follow-up sequence is pending. While it is set, PopupIsClosed,
        /// ScatterIsFinished and Stop skip ToIdleSpin.
        /// </summary>
        protected bool _skipIdle;

        public FooterComponent(int stepLines)
            : base(stepLines)
        {
        }

        public FooterComponent()
        {
        }

        /// <summary>
        /// Any open popup locks the spin button. The close handler below only unlocks it when no
        /// sequence is pending.
        /// </summary>
        public void Handle(PopupIsOpened message)
        {
            _footer.ToBusySpin();
        }

        public void Handle(PopupIsClosed message)
        {
            if (!_skipIdle)
            {
                _footer.ToIdleSpin();
            }
        }

        /// <summary>
        /// Auto spin shows the stop state and clears any pending flag, so the next Stop returns to
        /// idle.
        /// </summary>
        public void Handle(Plugin.Common.Slot.Events.AutoSpinEvents.Start message)
        {
            _footer.SetAutoSpinMode(true);
            _footer.ToIdleStop();
            _skipIdle = false;
        }

        public void Handle(Plugin.Common.Slot.Events.AutoSpinEvents.Resume message)
        {
            _footer.SetAutoSpinMode(true);
        }

        /// <summary>
        /// Ending auto spin always returns to idle spin, whatever _skipIdle holds.
        /// </summary>
        public void Handle(Plugin.Common.Slot.Events.AutoSpinEvents.End message)
        {
            _footer.SetAutoSpinMode(false);
            _footer.ToIdleSpin();
        }

        public void Handle(ReelsEngine.EventArgs.GiftSpins.Recovery message)
        {
            _footer.SetBalance(_gameSession.CurrentCoins);
            _footer.SetFreeSpinMode(true);
        }

        /// <summary>
        /// Re-enters free-spin display with the current balance. The additional mode, total win and
        /// multiplier values are applied only when the next spin is not a gift spin.
        /// </summary>
        public void Handle(Recovery message)
        {
            _footer.SetBalance(_gameSession.CurrentCoins);
            _footer.SetFreeSpinMode(true);
            if (!message.IsNextSpinWillBeGift)
            {
                _footer.SetAdditionalFreeSpinsMode(true);
                _footer.SetTotalWin(message.FreeSpinsAmount);
                _footer.SetInitMultiplierCount(message.IncreasingFreeSpinMultiplier);
            }
            
        }

        /// <summary>
        /// The flag is set before awaiting. A Stop or popup close arriving while the awaiter is
        /// pending then keeps the button busy. The footer switches to free-spin mode only once the
        /// awaiter completes.
        /// </summary>
        public async void Handle(Start message)
        {
            _skipIdle = true;
            await message.Awaiter;
            _footer.SetFreeSpinMode(true);
            _footer.SetAdditionalFreeSpinsMode(true);
            _footer.SetBalance(_gameSession.CurrentCoins);
            _footer.SetFreeSpinsCounter(message.FreeSpinsAmount, message.TotalFreeSpins);
        }

        /// <summary>
        /// Leaves free-spin and additional modes, returns to idle spin and drops any pending
        /// sequence.
        /// </summary>
        public virtual void Handle(End message)
        {
            _footer.SetFreeSpinMode(false);
            _footer.SetAdditionalFreeSpinsMode(false);
            _footer.ToIdleSpin();
            _skipIdle = false;
        }

        public void Handle(UpdateCount message)
        {
            _footer.SetFreeSpinMode(true);
            _footer.SetBalance(_gameSession.CurrentCoins);
            _footer.SetFreeSpinsCounter(message.CurrentFreeSpins, message.TotalFreeSpins, message.IncreasingFreeSpinMultiplier);
        }

        /// <summary>
        /// Reels starting clears the previous win and locks the spin button before the footer's own
        /// acceleration handling.
        /// </summary>
        public virtual void Handle(Accelerate message)
        {
            _footer.ResetWin();
            _footer.ToBusySpin();
            _footer.OnReelsAccelerate();
        }

        public virtual void Handle(Decelerate message)
        {
            _footer.ToIdleStop();
            _skipIdle = false;
        }

        /// <summary>
        /// Consumes the flag. Example: a ScatterInResult arriving after Decelerate leads to busy
        /// spin here, while a spin with no result event leads to idle spin. Either way the flag is
        /// cleared for the next spin.
        /// </summary>
        public virtual void Handle(Stop message)
        {
            if (!_skipIdle)
            {
                _footer.ToIdleSpin();
            }
            else
            {
                _footer.ToBusySpin();
            }
            _skipIdle = false;
        }

        public virtual void Handle(StopPressed message)
        {
            _footer.ToBusyStop();
        }

        public void Handle(OutOfCoins message)
        {
            _footer.SetAutoSpinMode(false);
            _footer.ToIdleSpin();
        }

        public virtual void Handle(Plugin.Common.Slot.Events.SlotEvents.Win message)
        {
            _footer.SetWin(message.Count, (long)message.FreeSpinsAmount);
        }

        /// <summary>
        /// Unlike BetChanged and BetAndLinesChanged, a line change also resets the displayed win.
        /// </summary>
        public virtual void Handle(LinesChanged message)
        {
            _footer.ResetWin();
            _footer.SetLinesCount(message.Count);
            _footer.SetTotalBet(message.TotalBet);
        }

        public void Handle(BetAndLinesChanged message)
        {
            _footer.SetLinesCount(message.LinesCount);
            _footer.SetTotalBet(message.TotalBet);
            _footer.SetBet(message.Bet);
        }

        public void Handle(BetChanged message)
        {
            _footer.SetBet(message.Count);
            _footer.SetTotalBet(message.TotalBet);
        }

        /// <summary>
        /// Scatter mode is turned on only when the event carries scatter info. Without it, the
        /// footer stays as it was.
        /// </summary>
        public void Handle(ScatterIsStarted message)
        {
            if (message.ScatterInfo != null)
            {
                _footer.SetScatterInfo(message.ScatterInfo);
                _footer.SetScatterMode(true);
            }
        }

        public void Handle(ScatterIsFinished message)
        {
            if (!_skipIdle)
            {
                _footer.ToIdleSpin();
            }
        }

        public void Handle(ScatterInResult message)
        {
            _skipIdle = true;
        }

        public void Handle(FreeSpinInResult message)
        {
            _skipIdle = true;
        }

        public void Handle(BonusInResult message)
        {
            _skipIdle = true;
        }

        public void Handle(StartGiftAfterOrdinary message)
        {
            _footer.SetAdditionalFreeSpinsMode(false);
        }

        public void Handle(FooterModeEvent message)
        {
            _footer.SetFreeSpinMode(message.FreeSpin);
        }

        public void Handle(DosAvailabilityEvent dosAvailability)
        {
            if (dosAvailability.IsDosAvailable)
            {
                ShowDosButton();
            }
            else
            {
                HideDosButton();
            }
        }

        public virtual void Handle(Plugin.Common.Slot.Events.SkipEvents.Enabled message)
        {
            _footer.ToSkip();
        }

        /// <summary>
        /// Chooses the state from the last spin result. With no result or zero free spins the
        /// button goes to idle spin; otherwise it stays busy for the coming free spins.
        /// </summary>
        public virtual void Handle(Plugin.Common.Slot.Events.SkipEvents.Disabled message)
        {
            _footer.DisableSkip();
            if (_responseWrapper.SpinResult == null || _responseWrapper.SpinResult.freeSpins == 0)
            {
                _footer.ToIdleSpin();
            }
            else
            {
                _footer.ToBusySpin();
            }
        }
    }

    /// <summary>
    /// Adds re-spin handling with the same _skipIdle pattern. Start, Recovery, Last and
    /// ReSpinInResult set the flag, and the first three also keep the button busy. End clears the
    /// flag and returns to idle.
    /// </summary>
    public class FooterComponentWithReSpin : FooterComponent, IListener<ReelsEngine.EventArgs.ReSpins.Start>,
                                             IListener<ReelsEngine.EventArgs.ReSpins.Recovery>, IListener<ReelsEngine.EventArgs.ReSpins.Last>, IListener<ReelsEngine.EventArgs.ReSpins.End>, IListener<ReSpinInResult>
    {
        public FooterComponentWithReSpin()
        {
        }

        public FooterComponentWithReSpin(int stepLines)
            : base(stepLines)
        {
        }

        /// <summary>
        /// Start and Last set the flag before awaiting, so a Stop arriving during the wait keeps
        /// the button busy.
        /// </summary>
        public async void Handle(ReelsEngine.EventArgs.ReSpins.Start message)
        {
            _skipIdle = true;
            await message.Awaiter;
            _footer.SetReSpinMode(true);
            _footer.ToBusySpin();
        }

        public void Handle(ReelsEngine.EventArgs.ReSpins.Recovery message)
        {
            _skipIdle = true;
            _footer.SetReSpinMode(true);
            _footer.ToBusySpin();
        }

        public async void Handle(ReelsEngine.EventArgs.ReSpins.Last message)
        {
            _skipIdle = true;
            await message.Awaiter;
            _footer.SetReSpinMode(true);
            _footer.ToBusySpin();
        }

        public void Handle(ReelsEngine.EventArgs.ReSpins.End message)
        {
            _footer.SetReSpinMode(false);
            _footer.ToIdleSpin();
            _skipIdle = false;
        }

        public void Handle(ReSpinInResult message)
        {
            _skipIdle = true;
        }
    }

    /// <summary>
    /// Uses the reels game's state machine to set the flag from spin responses and to stop the
    /// reels when stop is pressed. Load must run before Initialize, which reads _reelsGame.
    /// </summary>
    public class FooterWithGameStateMachine : FooterComponent, IListener<SlotClosed>, IListener<BonusFinished>
    {
        protected GameStateMachine<SpinResponse> _gameStateMachine;
        protected BaseReelsGame _reelsGame;

        public FooterWithGameStateMachine(int stepLines)
            : base(stepLines)
        {
        }

        public FooterWithGameStateMachine()
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
        }

        /// <summary>
        /// The base call clears the flag, so these checks decide it afresh. Example: a previous
        /// response with 0 free spins and a current one with 10 (or 10 then 0) sets the flag, as
        /// does any bonus or scatter response. A previous 10 and current 8 does not.
        /// </summary>
        public override void Handle(Decelerate message)
        {
            base.Handle(message);
            SpinResponse response = _gameStateMachine.Stop.CurrentResponse;
            var previousResponse = _gameStateMachine.Stop.PreviousResponse;
            if (response != null && previousResponse != null && ((response.FreeSpins.Count == 0 && previousResponse.FreeSpins.Count > 0) || (response.FreeSpins.Count > 0 && previousResponse.FreeSpins.Count == 0)))
            {
                _skipIdle = true;
            }
            
            if (response != null)
            {
                if (response.IsBonus || response.IsScatter)
                {
                    _skipIdle = true;
                }
            }
        }

        public void Handle(BonusFinished message)
        {
            _skipIdle = false;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
        }

        /// <summary>
        /// Only the game reference is cleared here; _gameStateMachine keeps its value.
        /// </summary>
        public override void Unload(LoadContext context)
        {
            base.Unload(context);
            _reelsGame = null;
        }

        /// <summary>
        /// DoStop is skipped until Initialize has fetched the state machine.
        /// </summary>
        public override void Handle(StopPressed message)
        {
            base.Handle(message);
            if (_gameStateMachine != null)
            {
                _gameStateMachine.DoStop();
            }
        }

        /// <summary>
        /// Closing the slot locks the spin button and sets the flag, so the following Stop keeps it
        /// busy.
        /// </summary>
        public void Handle(SlotClosed message)
        {
            _footer.ToBusySpin();
            _skipIdle = true;
        }
    }
}
