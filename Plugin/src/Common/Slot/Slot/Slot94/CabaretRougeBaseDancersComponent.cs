/*
 * Drives the dancer wild for one icon index during respins: subclasses supply the icon, the scene
 * number and the rule for when a dancer appears. Load must run before ProcessEnvironment.
 * ProcessEnvironment finds a holder for each reel, loads the dancer scene into a hidden reference
 * object under the reel 0 holder, builds the walk sequence and registers the dancer with a wild
 * activator shared through the environment. During play, Run shows a new dancer when the last reel
 * qualifies, AddAnimation chains the walk into state transitions, and ApplayShift rewrites stopped
 * entities' draw indexes so a reel renders as one tall symbol.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Events;
using Evtero.Scene;
using Evtero.States;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using BrivaRix.Common.Utils;
using Plugin.Common.Minigame;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Events;

namespace Plugin.Common.Slot.Slot.Slot94
{
    internal abstract class CabaretRougeBaseDancersComponent : EnvironmentComponent, IRunnerComponent
    {
        protected SceneObject _slotScene;
        private Game _game;
        private IContentManager _contentManager;

        protected IGraphicsSlotParams _slotParams;
        protected GameStateMachine<SpinResponse> _gameStateMachine;

        /// <summary>
        /// One holder per column, indexed by reel; sized in Load from SlotColumns and filled in
        /// ProcessEnvironment.
        /// </summary>
        protected SceneObject[] _reelsPoints;
        protected CabareRougeReferenceObject _referenceObject;

        protected SceneObject _dancer;
        /// <summary>
        /// Selects the scene file through SCENE_PATH; for example, 1 loads
        /// "slot/wild/wild1.object".
        /// </summary>
        protected abstract int PathIndex { get; }
        protected SceneObject _scene;
        private SequenceAction _girlWalkAction;
        protected ReelEngine _reelEngine;
        protected Index _drawIdx;
        private SceneObject _startPoint;
        /// <summary>
        /// The dancer's icon index on the reels, compared against view reel values and super symbol
        /// indexes.
        /// </summary>
        protected abstract int IconIndex { get; }
        protected SceneObject _soundsScene;
        protected BaseSoundSceneObject _bgAppearSound;
        protected BaseSoundSceneObject _dancerSound;

        private const string SCENE_PATH = "slot/wild/wild{0}.object";
        protected const string DEFAULT_PATTERN = "default";
        protected const string STATIC_PATTERN  = "static";

        public override void Load(LoadContext context)
        {
            _slotScene = context.Scene;
            _slotParams = context.SlotParams;
            _contentManager = context.ContentManager;
            _game = context.Game;
            // Only sized here; the holders are looked up in ProcessEnvironment, so that method
            // needs Load to have run first.
            _reelsPoints = new SceneObject[_slotParams.SlotColumns];
            _soundsScene = context.SoundsScene;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _reelEngine = environment.ReelEngine;
            _gameStateMachine = environment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _drawIdx = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            // Restores respins that are already in progress when the game initialises.
            _gameStateMachine.InitGame.ParamedEntering += InitGameOnParamedEntering;
            for (int i = 0; i < _reelsPoints.Length; i++)
            {
                var point = _slotScene.BFSearch<SceneObject>(string.Format("wildHolder_reel{0}", i));
                _reelsPoints[i] = point;
            }
            // The reel 0 holder parents the reference object; its draw order is captured so the
            // walk sequence can restore it.
            _startPoint = _reelsPoints[0];
            var walkDrawOrder = _startPoint.DrawOrder;
            _scene = Plugin.Common.Minigame.SceneHelper.LoadScene(_contentManager, _game, string.Format(SCENE_PATH, PathIndex), "root");
            _dancer = _scene.BFSearch<SceneObject>("wild");
            _referenceObject = new CabareRougeReferenceObject(_game, _scene, _reelsPoints);
            _referenceObject.AddChild(_scene);
            _startPoint.AddChild(_referenceObject);
            // Stays hidden until a dancer is shown.
            Utils.SetVisibility(_referenceObject, false);
            // Runs last in the sequence: parks the dancer on its static pattern, lifts the reel 0
            // holder above everything with int.MaxValue and has the reference object recompute its
            // positions.
            var preGirlWalkAction = new FuncAction(delegate
                                                   {
                                                       _dancer.PostStateMachineEvent(STATIC_PATTERN);
                                                       _startPoint.DrawOrder = int.MaxValue;
                                                       _referenceObject.UpdatePositions();
                                                   }, true);
            // Runs first in the sequence, restoring the draw order captured above before the walk
            // starts.
            var postGirlWalkAction = new FuncAction(delegate
                                                    {
                                                        _startPoint.DrawOrder = walkDrawOrder;
                                                    }, true);
            // Order of play: restore the draw order, post "walk" and wait for it to end, then the
            // finishing step; this one instance is handed out on every DancerAction call while
            // dancers exist.
            _girlWalkAction = new SequenceAction(new AbstractIntervalAction[]
                                                 {
                                                     postGirlWalkAction,
                                                     _dancer.PostStateMachineEventAndWait("walk"),
                                                     preGirlWalkAction
                                                 });
            // Null when no activator is set yet or the one set is of another type; the first
            // component to get here creates it, and later ones add to it.
            var wildActivator = environment.WildActivator as CabaretRougeWildActivator;

            {
                var soundsObject = _soundsScene.BFSearch<SceneObject>("girl_bg_anim");
                // The sound is taken from the object's first component.
                _bgAppearSound = soundsObject.Components.All[0] as BaseSoundSceneObject;

                soundsObject = _soundsScene.BFSearch<SceneObject>("girl_dance");
                _dancerSound = soundsObject.Components.All[0] as BaseSoundSceneObject;
            }

            if (wildActivator == null)
            {
                wildActivator = new CabaretRougeWildActivator(_reelEngine, _dancerSound);
                environment.WildActivator = wildActivator;
            }
            // Each dancer component registers its own dancer, under its own icon index, with the
            // same activator.
            wildActivator.AddDancer(IconIndex, _dancer);
        }

        /// <summary>
        /// Subclasses bind this to transitions into a new request; when respins have ended with a
        /// transform pending, it redraws reel 0 with this component's own super symbol index.
        /// </summary>
        protected void ToMakeRequestOnTriggered(Event @event)
        {
            if (IsFinishRespin)
            {
                ApplayShift(true, 0, true);
            }
        }

        private void InitGameOnParamedEntering(SpinResponse current, SpinResponse previous)
        {
            // Reads the stop state's response, not the responses passed in.
            var state = _gameStateMachine.Stop.CurrentResponse;
            if (state.ReSpinCount > 0)
            {
                IsRecoveryRespins(state.ViewReels);
            }
        }

        /// <summary>
        /// A reel counts only when every icon on it equals IconIndex: with four rows, [12,12,12,12]
        /// adds a dancer at that reel, but [12,12,12,5] does not. Returns true if any reel matched,
        /// after sending a single Start message.
        /// </summary>
        protected virtual bool IsRecoveryRespins(List<List<int>> viewReels)
        {
            var isRecovery = false;
            for (var i = 0; i < viewReels.Count; i++)
            {
                var reel = viewReels[i];
                if (reel.Count(icon => icon == IconIndex) == reel.Count)
                {
                    _referenceObject.AddDancer(i);
                    isRecovery = true;
                }
            }
            if (isRecovery)
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<CabaretRougeRespins.Start>();
            }
            return isRecovery;
        }

        /// <summary>
        /// Redraws one reel's stopped entities as the tall dancer. Row 0 gets the complex index of
        /// IconIndex, or of the ordinary dancer when isApplyOwnIndex is false, built from the
        /// matching super symbol's height and width. Every other row gets -1. With isClear, the
        /// reference object is hidden and its positions are dropped first.
        /// </summary>
        protected void ApplayShift(bool isApplyOwnIndex, int reelIndex, bool isClear = true)
        {
            if (isClear)
            {
                Utils.SetVisibility(_referenceObject, false);
                _referenceObject.Positions.Clear();
            }
            for (var j = 0; j < _slotParams.SlotRows; j++)
            {
                var entity = _reelEngine.GetStopedEntity(reelIndex, j);
                if (entity != null)
                {
                    // Animation is stopped before the draw index changes.
                    _reelEngine.StopAnimation(entity, string.Empty);
                    if (j == 0)
                    {
                        // Only the super symbol whose index equals IconIndex supplies the size; if
                        // none matches, row 0 keeps its draw index.
                        foreach (var symb in _slotParams.SuperSymbols)
                        {
                            if (symb.Index == IconIndex)
                            {
                                var index = Symbol.GetComplexIndex(isApplyOwnIndex ? IconIndex
                                                                       : CabaretRougeConstants.ORDINARY_DANCER_INDEX,
                                                                   symb.Height, symb.Width);
                                var drawIndex = entity.Get<int>(_drawIdx);
                                // Already holds this index, so nothing is written.
                                if (drawIndex == index)
                                {
                                    break;
                                }
                                entity.Set(_drawIdx, index);
                                break;
                            }
                        }
                    }
                    else
                    {
                        entity.Set<int>(_drawIdx, -1);
                    }
                }
            }
        }

        /// <summary>
        /// True once the current stop response has no respins left and the reference object still
        /// has a transform pending.
        /// </summary>
        protected bool IsFinishRespin
        {
            get
            {
                return _gameStateMachine.Stop.CurrentResponse.ReSpinCount == 0 && _referenceObject.IsNeedTransform;
            }
        }

        /// <summary>
        /// Replaces the transition's animation with a lazy one, so DancerAction is read when the
        /// animation is built and the walk plays alongside the previous animation.
        /// </summary>
        protected void AddAnimation(AbstractTransition transition)
        {
            var prevAnimation = transition.Animation;
            transition.SetLazyAnimation(() => new ParallelAction(DancerAction, prevAnimation));
        }

        /// <summary>
        /// Returns the shared walk sequence while the reference object holds dancers, otherwise a
        /// new empty action.
        /// </summary>
        public AbstractIntervalAction DancerAction
        {
            get
            {
                if (_referenceObject.IsHaveDancers)
                {
                    return _girlWalkAction;
                }
                return new EmptyAction();
            }
        }

        /// <summary>
        /// Checks the last reel of the stop response; a new dancer appears only while respins
        /// remain. The awaiter reference is held across the appearance so the caller waits for it,
        /// and popup opened and closed messages bracket it. Being async void, this returns to its
        /// caller at the first await.
        /// </summary>
        public virtual async void Run(Awaiter<bool> awaiter)
        {
            var response = _gameStateMachine.Stop.CurrentResponse;
            var reel = response.ViewReels[_slotParams.SlotColumns - 1];
            if (IsNeedRun(reel) && response.ReSpinCount > 0)
            {
                awaiter.AddRef();
                MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
                await AppearDancer(awaiter);
                MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();
                awaiter.Release();
            }
            // When respins are over and a transform is pending, End is sent; if an appearance ran,
            // this happens after it.
            if (response.ReSpinCount == 0 && _referenceObject.IsNeedTransform)
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<CabaretRougeRespins.End>();
            }
        }


        /// <summary>
        /// Receives the last reel of the view and decides whether a dancer appears on it.
        /// </summary>
        protected abstract bool IsNeedRun(List<int> lastReel);

        /// <summary>
        /// Sends Start and adds a dancer with -1 to the reference object. It then lifts the reel 0
        /// holder to the top draw order and sets draw index 7 on each stopped entity of the last
        /// column before the background animation.
        /// </summary>
        protected virtual async Task AppearDancer(Awaiter<bool> awaiter)
        {
            MachineEnvironment.EventAggregator.SendMessageAsync<CabaretRougeRespins.Start>();
            _referenceObject.AddDancer(-1);
            _startPoint.DrawOrder = int.MaxValue;
            for (int i = 0; i < _slotParams.SlotRows; i++)
            {
                var entity = _reelEngine.GetStopedEntity(_slotParams.SlotColumns - 1, i);
                if (entity != null)
                {
                    entity.Set<int>(_drawIdx, 7);
                }
            }
            await BgDancerAnimation(awaiter);
        }

        /// <summary>
        /// Plays only when exactly one position is recorded. The background sound plays, the
        /// dancer's "anim" event is awaited, and the dancer returns to static, all while the
        /// awaiter reference is held.
        /// </summary>
        protected async Task BgDancerAnimation(Awaiter<bool> awaiter)
        {
            if (_referenceObject.Positions.Count == 1)
            {
                awaiter.AddRef();
                _bgAppearSound.Play();
                await _dancer.PostStateMachineEventAsync("anim");
                _dancer.PostStateMachineEvent(STATIC_PATTERN);
                awaiter.Release();
            }
        }

        /// <summary>
        /// Removes only the handler added in ProcessEnvironment; the null check covers a component
        /// that never reached ProcessEnvironment.
        /// </summary>
        public override void Unsubscribe()
        {
            if (_gameStateMachine != null)
            {
                _gameStateMachine.InitGame.ParamedEntering -= InitGameOnParamedEntering;
            }
        }
    }
}
