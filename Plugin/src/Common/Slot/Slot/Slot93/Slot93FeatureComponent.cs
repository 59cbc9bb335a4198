/*
 * Drives this slot's extra visuals: per-reel sand fall animations, a giant icon placed under the
 * door holder, and random voice lines after sizeable wins. Scene objects are looked up when the
 * game scene loads and when the component loads, and other code pulls ready-to-run actions from
 * the public getters. The giant icon is shown from the start-game response, either at Initialize
 * or when a StartGameResponseReceived message arrives. Stop and stop-autospin messages end the
 * running giant icon start animation early and let its skip animation play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Events;
using static Plugin.Common.Slot.Events.FooterEvents;
using Slots.Common;
using Slots.Common.Utils;

using AbstractState = Evtero.States.AbstractState;

namespace Plugin.Common.Slot.Slot.Slot93
{
    internal class Slot93FeatureComponent : EnvironmentComponent, IListener<StopPressed>, IListener<StopAutoSpinPressed>,
        IListener<Slot93Events.StartGameResponseReceived>
    {
        private SceneObject _gameScene;
        private GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame> _game;
        private SceneGenerator _sceneGenerator;
        private SceneObject _giantIcon;
        private SceneObject _randomVoice;
        private SceneObject _freeSpinsBg;

        /// <summary>
        /// Sand falls in the order found; an index equals the reel number only if every sands_fall_
        /// id below it exists, since missing ids are skipped.
        /// </summary>
        private readonly List<SceneObject> _sandFalls = new List<SceneObject>();

        private BaseSoundSceneObject _fallSound;

        private Random _random = new Random();

        private ResponseWrapper _responseWrapper;

        /// <summary>
        /// Actions from the last start and skip requests, kept so a stop press can reach them; both
        /// are cleared when the skip action finishes.
        /// </summary>
        private AbstractIntervalAction _currentGiantIconAction;
        private AbstractIntervalAction _currentGiantIconSkipAction;

        /// <summary>
        /// Exclusive upper bound for the voice number, so states vo_0 to vo_6 are used.
        /// </summary>
        private const int MAX_RANDOM_VOICES = 7;

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            // Reads _gameScene, so OnGameSceneLoaded must have run before this call.
            CollectSandFalls(environment.ReelConfig.ReelCount);
        }

        public override void OnGameSceneLoaded(SceneObject scene)
        {
            base.OnGameSceneLoaded(scene);

            _gameScene = scene;
            _randomVoice = scene.FindById<SceneObject>("random_voice");
            _freeSpinsBg = scene.FindById<SceneObject>("fs_bg");
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);

            _game = context.GameScene as GraphicsSlotGame<ReelsEngine.BaseGame.BaseReelsGame>;

            _sceneGenerator = new SceneGenerator(context.SceneBuilder, context.ContentManager);
            _responseWrapper = context.ResponseWrapper;

            var collapsingScene = context.SoundsScene.FindById<SceneObject>("collapsing");
            // Only the first component of the collapsing object is taken; if it is missing or not
            // a sound object, _fallSound stays null and GetFallSound returns null.
            if (collapsingScene != null && collapsingScene.Components.All.Count > 0)
            {
                _fallSound = collapsingScene.Components.All[0] as BaseSoundSceneObject;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            // Covers a start-game response already present when this component initializes; later
            // responses arrive through the StartGameResponseReceived handler.
            if (_responseWrapper.REStartGameResponse != null)
            {
                ShowInitialGiantIcon(_responseWrapper.REStartGameResponse.InitialReels);
            }
        }

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            MachineEnvironment.EventAggregator.RemoveListener(this);
        }

        public void Handle(StopPressed message)
        {
            DoGiantIconSkip();
        }

        public void Handle(StopAutoSpinPressed message)
        {
            DoGiantIconSkip();
        }

        public void Handle(Slot93Events.StartGameResponseReceived message)
        {
            ShowInitialGiantIcon(message.Response.InitialReels);
        }

        public BaseSoundSceneObject GetFallSound()
        {
            return _fallSound;
        }

        /// <summary>
        /// Creates the giant icon at most once and parents it under door_holder; it stays null when
        /// the holder or the object cannot be found, so later calls try again.
        /// </summary>
        private void LoadGiantIcon()
        {
            if (_giantIcon != null)
            {
                return;
            }

            var doorHolder = _gameScene.FindById<SceneObject>("door_holder");
            if (doorHolder == null)
            {
                return;
            }

            _giantIcon = _sceneGenerator.GetSceneObject("slot/scatterpay.object", "root");

            if (_giantIcon == null)
            {
                return;
            }

            doorHolder.AddChild(_giantIcon);
        }

        private void CollectSandFalls(int reelsCount)
        {
            for (var i = 0; i < reelsCount; i++)
            {
                var sandFall = _gameScene.FindById<SceneObject>("sands_fall_" + i);
                if (sandFall != null)
                {
                    _sandFalls.Add(sandFall);
                }
            }
        }

        private AbstractIntervalAction GetReelAnimation(int reel, string animName)
        {
            // Out-of-range reels, sand falls without a state machine and unknown states all yield
            // an EmptyAction, so callers always get an action they can run.
            if (reel >= _sandFalls.Count || _sandFalls[reel].StateMachine == null)
            {
                return new EmptyAction();
            }
            var state = _sandFalls[reel].StateMachine.FindStateById(animName);
            if (state != null)
            {
                return state.EnterAction;
            }

            return new EmptyAction();
        }

        private bool IsFreeSpins()
        {
            if (_freeSpinsBg == null || _freeSpinsBg.StateMachine == null || _freeSpinsBg.StateMachine.ActiveStates == null)
            {
                return false;
            }

            // Free spins count as active when the fs_bg state machine has either of these states
            // active.
            return _freeSpinsBg.StateMachine.ActiveStates.Any(p => p.Id == "show" || p.Id == "without_sound");
        }

        public AbstractIntervalAction GetStartFallAnimation(int reel)
        {
            return GetReelAnimation(reel, IsFreeSpins() ? "free_spin" : "regular_spin");
        }

        public AbstractIntervalAction GetResetFallAnimation(int reel)
        {
            return GetReelAnimation(reel, "default");
        }

        /// <summary>
        /// Counts how many leading lists start with 0 and joins that with the first list's length.
        /// Example: [[0,4,5],[0,1,2],[3,1,1]] stops at index 2 and gives 2x3; a first value other
        /// than 0 gives an empty string, meaning no giant icon.
        /// </summary>
        public string GetGiantIconSize(List<List<int>> viewReels)
        {
            if (viewReels[0][0] != 0)
            {
                return string.Empty;
            }

            int i = 1;
            for (; i < viewReels.Count; i++)
            {
                if (viewReels[i][0] != 0)
                {
                    break;
                }
            }

            return i + "x" + viewReels[0].Count;
        }

        private void ShowInitialGiantIcon(List<List<int>> initialReels)
        {
            if (initialReels == null)
            {
                return;
            }

            // The size is measured on the flipped reels, not on the layout of the response.
            var reels = IconConverter.FlipReels(initialReels);
            var iconSize = GetGiantIconSize(reels);

            if (string.IsNullOrEmpty(iconSize))
            {
                return;
            }

            LoadGiantIcon();

            if (_giantIcon != null)
            {
                // Posting default first resets the icon so the show state is entered from a known
                // state.
                _giantIcon.PostStateMachineEvent("default");
                _giantIcon.PostStateMachineEvent("show_" + iconSize);
            }
        }

        private AbstractIntervalAction GetGiantIconAnimation(string animName, long winAmount)
        {
            if (_giantIcon == null)
            {
                LoadGiantIcon();
            }

            if (_giantIcon == null || _giantIcon.StateMachine == null)
            {
                return new EmptyAction();
            }
            // The win text is written only for positive amounts, so the reset request with zero
            // leaves the previous text in place.
            if (winAmount > 0)
            {
                var text = _giantIcon.FindById<SceneObject>("win_txt_anim");
                if (text != null)
                {
                    var txt = text.FindById<TextSceneObject>("txt");
                    if (txt != null)
                    {
                        txt.Text = winAmount.ToCommaSeparatedString();
                    }
                }
            }

            var state = _giantIcon.StateMachine.FindStateById(animName);
            if (state == null)
            {
                return new EmptyAction();
            }

            return state.EnterAction;
        }

        public AbstractIntervalAction GetGiantIconStartAnimation(string iconSize, long winAmount)
        {
            // Remembered so DoGiantIconSkip can end it early.
            return _currentGiantIconAction = GetGiantIconAnimation("anim_" + iconSize, winAmount);
        }

        public AbstractIntervalAction GetGiantIconSkipAnimation(string iconSize, long winAmount)
        {
            _currentGiantIconSkipAction = GetGiantIconAnimation("skip_" + iconSize, winAmount);

            // Removing before adding keeps a single subscription when the same state action is
            // returned again. While Beginning stays attached the skip ends as soon as it starts;
            // DoGiantIconSkip detaches it so the skip actually plays.
            _currentGiantIconSkipAction.Beginning -= RemoveGiantIconSkipAnimation;
            _currentGiantIconSkipAction.Beginning += RemoveGiantIconSkipAnimation;
            _currentGiantIconSkipAction.Done -= ResetGiantIconAnimations;
            _currentGiantIconSkipAction.Done += ResetGiantIconAnimations;

            return _currentGiantIconSkipAction;
        }

        private void DoGiantIconSkip()
        {
            if (_currentGiantIconSkipAction != null)
            {
                _currentGiantIconSkipAction.Beginning -= RemoveGiantIconSkipAnimation;
            }

            // Ending the start animation hands over to the skip animation, whose immediate end was
            // just disabled.
            if (_currentGiantIconAction != null)
            {
                _currentGiantIconAction.End();
            }
        }

        private void RemoveGiantIconSkipAnimation()
        {
            if (_currentGiantIconSkipAction != null)
            {
                _currentGiantIconSkipAction.End();
            }
        }

        private void ResetGiantIconAnimations()
        {
            _currentGiantIconAction = null;
            _currentGiantIconSkipAction = null;
        }

        public AbstractIntervalAction GetGiantIconResetAnimation()
        {
            return GetGiantIconAnimation("default", 0);
        }

        public AbstractIntervalAction GetRandomVoiceAnimation()
        {
            // A missing spin result or failed conditions give an EmptyAction, so the caller's
            // sequence continues without a voice.
            if (_responseWrapper == null || _responseWrapper.SpinResult == null || !CheckRandomVoiceConditions(_responseWrapper.SpinResult))
            {
                return new EmptyAction();
            }

            return new FuncAction(() => PlayRandomVoice(), true);
        }

        private void PlayRandomVoice()
        {
            if (_randomVoice == null)
            {
                return;
            }

            _randomVoice.PostStateMachineEvent("default");
            // Posting default first lets the same voice state be entered again on a later win.
            _randomVoice.PostStateMachineEvent("vo_" + _random.Next(0, MAX_RANDOM_VOICES));
        }

        private bool CheckRandomVoiceConditions(Slots.Common.Plugin.Model.SpinResult spinResult)
        {
            // A 0 in the first view position, the value GetGiantIconSize treats as the giant icon
            // start, suppresses the voice.
            if ((spinResult.viewReels != null && spinResult.viewReels[0][0] == 0))
            {
                return false;
            }
            if ((spinResult.winLines == null || spinResult.winLines.Count == 0))
            {
                return false;
            }
            // A single win on line id 0 does not count.
            if (spinResult.winLines.Count == 1 && spinResult.winLines[0].lineId == 0)
            {
                return false;
            }
            // The win must exceed three times lines times bet: with 20 lines and a bet of 5 the
            // threshold is 300, so 300 stays silent and 301 plays a voice.
            return spinResult.winAmount > spinResult.linesCount * spinResult.bet.value * 3;
        }
    }
}
