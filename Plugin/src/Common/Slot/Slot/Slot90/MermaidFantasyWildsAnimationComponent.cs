/*
 * Drives the expanding wild animation on the short reels, using three preloaded wild scenes. When
 * a spin response leaves the MakeRequest state, it works out which trailing cells of each short
 * reel hold wilds, arms that reel's wait action and raises a single PopupIsOpened event. As each
 * such reel stops, its wild scene is shown and animated and a fade overlay is scheduled; the wait
 * action is released once the animation ends, and the last reel stopping hides the fade. Load must
 * precede Initialize, which subscribes to the events that Unsubscribe removes, and Run resets the
 * wild scenes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using static Plugin.Common.Slot.Events.SlotEvents;
using Plugin.Common.Minigame;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot90
{
    class MermaidFantasyWildsAnimationComponent : SlotComponent, IRunnerComponent
    {
        private const string WILDS_SCENE_PATH = "slot/wild/wild.object";
        private const string WILD_PATTERN = "wild_{0}";
        private const int SHORT_REEL_LENGHT = 3;
        private const int SHORT_REEL_COUNT = 3;
        private const int REEL_COUNT = 6;
        private const string SHORT_REEL_WILD = "child_1";
        private const string ANIM_PATTERN = "anim";
        private const string FADE_ID = "blackout";
        private const string SHOW_STATE = "show";
        private const string DEFAULT_STATE = "default";
        private const int SHOW_FADE_DELAY = 2500;
        /// <summary>
        /// Each value is the sum of 2*row+1 over the window rows holding icon 15 (row 0 gives 1,
        /// row 1 gives 3, row 2 gives 5), so UpOne is 3+5, DownOne is 1+3 and Center is 3. The
        /// number is sent to the wild child as wild_{value}.
        /// </summary>
        private enum  WildsState
        {
            None=0,
            UpOne=8,
            UpTwo=5,
            Center=3,
            DownOne=4,
            DownTwo=1,
            Full=9
        }
        /// <summary>
        /// Holds one state per short reel, rewritten for every spin response and read when that
        /// reel stops.
        /// </summary>
        readonly WildsState[] _wildsStates = new WildsState[SHORT_REEL_COUNT];
        /// <summary>
        /// Counts the rows skipped before the short window: with 7 slot rows and a 3-row short
        /// reel, cells from index 4 on are examined.
        /// </summary>
        int _offsetShortReel;
        BaseReelsGame _reelsGame;
        /// <summary>
        /// Holds one loaded wild scene per holder; _shortReelWilds keeps each scene's child_1 node,
        /// which receives the partial wild_N events.
        /// </summary>
        readonly SceneObject[] _sceneWilds = new SceneObject[SHORT_REEL_COUNT];
        readonly SceneObject[] _shortReelWilds = new SceneObject[SHORT_REEL_COUNT];
        SceneObject _slotScene;
        MermaidFantasyReelEngine _reelEngine;
        GameStateMachine<SpinResponse> _gameStateMachine;
        IGraphicsSlotParams _slotParams;
        Evtero.Content.IContentManager _contentManager;
        Game _game;
        Index _drawIdx;
        SceneObject _fadeScene;
        /// <summary>
        /// Only caches context references; Initialize depends on them, so Load must run first.
        /// </summary>
        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
            _slotScene = context.Scene;
            _slotParams = context.SlotParams;
            _contentManager = context.ContentManager;
            _game = context.Game;
        }
        public override void Initialize()
        {
            // Resets the shared wait actions to skipping before any spin response can arm them.
            MermaidFantasyUtils.Init();
            _offsetShortReel = _slotParams.SlotRows - SHORT_REEL_LENGHT;
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _reelEngine = _reelsGame.ReelEngine as MermaidFantasyReelEngine;
            _reelEngine.ReelStoped += ReelEngineOnReelStoped;
            _gameStateMachine.MakeRequest.ParamedExited += MakeRequestOnParamedExited;
            _drawIdx = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            // Each holder, wild_holder_0 to wild_holder_2, gets its own freshly loaded wild scene,
            // hidden until its reel stops with wilds.
            for (int i = 0; i < SHORT_REEL_COUNT; i++)
            {
                SceneObject holder = _slotScene.BFSearch<SceneObject>("wild_holder_" + i);
                SceneObject wild = SceneHelper.LoadScene(_contentManager, _game, WILDS_SCENE_PATH, "root");
                _sceneWilds[i] = wild;
                _shortReelWilds[i] = wild.BFSearch<SceneObject>(SHORT_REEL_WILD);
                holder.AddChild(wild);
                wild.SetVisibility(false);
            }
            _fadeScene = _slotScene.BFSearch<SceneObject>(FADE_ID);
        }
        /// <summary>
        /// Recomputes every short reel's state from the new response. Reels with wilds have their
        /// wait action armed (Skip set to false), and PopupIsOpened is sent asynchronously just
        /// once, for the first such reel.
        /// </summary>
        private void MakeRequestOnParamedExited(SpinResponse current, SpinResponse previous)
        {
            bool isStart = false;
            for (int index = 0; index < MermaidFantasyConstats.SHORT_REELS.Length; index++)
            {
                _wildsStates[index] = FindWildsState(current, index);
                if (_wildsStates[index] == WildsState.None)
                {
                    continue;
                }
                MermaidFantasyUtils.DelayReel(index,true);
                if (isStart)
                {
                    continue;
                }
                isStart = true;
                MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsOpened>();
            }
        }
        /// <summary>
        /// This is an async void event handler, so the reel engine does not observe its completion
        /// or exceptions, and each stop is handled on its own.
        /// </summary>
        private async void ReelEngineOnReelStoped(int reelIndex)
        {
            // Reel index 5 is the last of six, so its stop clears the fade whether or not it is a
            // short reel.
            if (reelIndex + 1 == REEL_COUNT)
            {
                HideFadeHolder();
            }
            if (!MermaidFantasyConstats.SHORT_REELS.Contains(reelIndex))
            {
                return;
            }
            WildsState state = _wildsStates[reelIndex];
            if (state == WildsState.None)
            {
                return;
            }
            _sceneWilds[reelIndex].SetVisibility(true);
            // Partial states first move the child to wild_N. Once that event completes,
            // DrawableIndex is set to 2 on the non-null force-stopped entities at positions 4 to 6
            // of the reel. Full skips both steps.
            if (state != WildsState.Full)
            {
                await _shortReelWilds[reelIndex].PostStateMachineEventAsync(string.Format(WILD_PATTERN, (int)state));
                for (int i = 4; i < 7; i++)
                {
                    Entity extraEntity = _reelEngine.GetForceStopedEntity(reelIndex, i);
                    if (extraEntity != null)
                    {
                        extraEntity.Set(_drawIdx, 2);
                    }
                }
            }
            // The animation task is started before the child is reset and the fade is scheduled,
            // then awaited, so the reel's wait action is released only after the animation
            // finishes.
            Task animationTask = _sceneWilds[reelIndex].PostStateMachineEventAsync(ANIM_PATTERN);
            _shortReelWilds[reelIndex].PostStateMachineEvent(DEFAULT_STATE);
            ShowFadeHolder(SHOW_FADE_DELAY);
            await animationTask;
            MermaidFantasyUtils.DelayReel(reelIndex, false);
        }
        /// <summary>
        /// Fire-and-forget: it waits fadeDelay on GameTimer before showing the overlay, so a
        /// HideFadeHolder call made during the wait is overridden when the wait ends.
        /// </summary>
        private async void ShowFadeHolder(int fadeDelay)
        {
            await GameTimer.Wait(fadeDelay);
            _fadeScene.PostStateMachineEvent(SHOW_STATE);
        }
        private void HideFadeHolder()
        {
            _fadeScene.PostStateMachineEvent(DEFAULT_STATE);
        }
        /// <summary>
        /// Reads the cells after _offsetShortReel. Three 15s or three 2s give Full; otherwise each
        /// 15 at window position p adds 2p+1, so [7,15,15] gives 3+5=8, which is UpOne. Icon 2 on
        /// its own, fewer than three times, yields None.
        /// </summary>
        private WildsState FindWildsState(SpinResponse current, int reelIndex)
        {
            List<int> shortReel = current.ViewReels[reelIndex].Skip(_offsetShortReel).ToList();
            List<int> wilds = shortReel.Where(icon => icon == 15).ToList();
            List<int> wilds2 = shortReel.Where(icon => icon == 2).ToList();
            if (wilds.Count == SHORT_REEL_LENGHT || wilds2.Count == SHORT_REEL_LENGHT)
            {
                return WildsState.Full;
            }
            if (wilds.Count > 0)
            {
                int wildIndex = 0;
                for (int index = 0; index < shortReel.Count; index++)
                {
                    if (shortReel[index] == 15)
                    {
                        int res = index * 2 + 1;
                        wildIndex += res;
                    }
                }
                return (WildsState)(wildIndex);
            }
            return WildsState.None;
        }
        /// <summary>
        /// The null checks let this run even if Initialize never assigned the engine or the state
        /// machine.
        /// </summary>
        public override void Unsubscribe()
        {
            if (_reelEngine != null)
            {
                _reelEngine.ReelStoped -= ReelEngineOnReelStoped;
            }
            if (_gameStateMachine != null)
            {
                _gameStateMachine.MakeRequest.ParamedExited -= MakeRequestOnParamedExited;
            }
        }

        /// <summary>
        /// Returns every wild scene to its default state and hides it; the awaiter is not used.
        /// </summary>
        public void Run(Awaiter<bool> awaiter)
        {
            for (int i = 0; i < _sceneWilds.Length; i++)
            {
                _sceneWilds[i].PostStateMachineEvent(DEFAULT_STATE);
                _sceneWilds[i].SetVisibility(false);
            }
        }
    }
}
