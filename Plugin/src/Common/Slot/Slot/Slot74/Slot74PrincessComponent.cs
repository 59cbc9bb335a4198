/*
 * Handles the princess feature for re-spins. It plays a one-off princess animation over the grid
 * and removes it when its state exits. It reports whether reels 1 to 3 each show a princess icon,
 * and whether the current result is a re-spin. It also starts and stops a sound taken from the
 * free-spins background. That sound is found lazily and moved under the game scene on first use. A
 * spin request resets any princess still playing.
 */
using System;
using System.Collections.Generic;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.States;
using Evtero.Content;
using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot.Slot74
{
    internal class Slot74PrincessComponent : EnvironmentComponent
    {
        /// <summary>
        /// Icon ids that count as a princess for IsBigPrincessIconNeed.
        /// </summary>
        private readonly List<int> _PRINCESS_ID = new List<int>() { 12, 2 };
        /// <summary>
        /// Number of reels checked, starting at reel 1, and the count needed for a big princess.
        /// </summary>
        private const int MAX_PRINCESS_ITEMS_COUNT = 3;
        private const string PRINCESS_ANIM_ID = "play";

        private SceneObject _iconRendererObject;
        protected IContentManager _contentManager;
        protected SceneBuilder _sceneBuilder;
        protected IReelsConfig _reelConfig;
        protected GraphicsSlotGame<BaseReelsGame> _gameScene;
        protected SceneObject _scene;
        private SceneObject _princess;
        private BaseReelsGame _reelsGame;
        /// <summary>
        /// Returned unchanged by PrincessAnimationDuration.
        /// </summary>
        private const float PRINCESS_ANIMATION_DURATION = 3417f;

        private SceneObject _freeSpinsBg = null;
        private BaseSoundSceneObject _freeSpinsBgSound = null;
        private ResponseWrapper _responseWrapper;

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _reelConfig = environment.ReelEngine.ReelConfig;
            _iconRendererObject = (SceneObject)environment.IconRenderObject;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
            _scene = context.Scene;
            _gameScene = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
            _sceneBuilder = context.SceneBuilder;
            _contentManager = context.ContentManager;
            _responseWrapper = context.ResponseWrapper;
        }

        public override void Initialize()
        {
            base.Initialize();
            if (_reelsGame != null && _reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering += OnSpin;
            }
        }

        public override void Unload(LoadContext context)
        {
            if (_reelsGame != null && _reelsGame.GameLogic != null)
            {
                _reelsGame.GameLogic.MakeRequest.Entering -= OnSpin;
            }
            _responseWrapper = null;
            _scene = null;
            _sceneBuilder = null;
            _contentManager = null;
            _gameScene = null;
            _iconRendererObject = null;
            _reelConfig = null;
            base.Unload(context);
        }

        public override void OnSlotStarted()
        {
            if (_freeSpinsBg == null)
            {
                _freeSpinsBg = _gameScene.GetFreeSpinsBackground();
            }
        }

        public bool IsReSpin
        {
            get
            {
                // Uses the result of the current spin if there is one, otherwise the last spin
                // result from the game response; any positive reSpinCount means a re-spin.
                return (_responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult).reSpinCount > 0;
            }
        }

        public void PlayReSpinSound()
        {
            // The sound is touched only during manual, non-free-spin play.
            if (FreeSpinsBgSound != null && !_gameScene.SlotStateListener.IsAutoSpins && !_gameScene.SlotStateListener.IsFreeSpins)
            {
                FreeSpinsBgSound.Play();
            }
        }

        public void StopReSpinSound()
        {
            if (FreeSpinsBgSound != null && !_gameScene.SlotStateListener.IsAutoSpins && !_gameScene.SlotStateListener.IsFreeSpins)
            {
                FreeSpinsBgSound.Stop();
            }
        }

        /// <summary>
        /// Returns a princess that is still on screen to its default state when a new spin is
        /// requested.
        /// </summary>
        private void OnSpin()
        {
            if (_princess != null)
            {
                _princess.PostStateMachineEventAsync("default");
            }
        }

        /// <summary>
        /// Builds a fresh princess from its scene file on every call and adds it to the game scene.
        /// It is placed one symbol width to the right of the icon renderer origin at y = 0 and
        /// matches the scene scale.
        /// </summary>
        public void RunPrincessAnimation(List<List<int>> viewReels)
        {
            SceneResource resource = _contentManager.Load<SceneResource>("slot/princess.object");
            _princess = _sceneBuilder.BuildSceneObject<SceneObject>("root", resource);

            if (_princess == null)
            {
                return;
            }

            _gameScene.AddChild(_princess);
            _princess.Model.Position = _gameScene.TransformWorldToLocal(_iconRendererObject.Model.WorldPosition +
                                       new Vector2D(_reelConfig.SymbolSize.X * _scene.Model.Scale.X, 0));
            _princess.Model.Scale = new Vector2D(_scene.Model.Scale.X, _scene.Model.Scale.Y);
            AbstractState anim = _princess.StateMachine.FindStateById(PRINCESS_ANIM_ID);
            // The handler is declared first and assigned after, so the lambda can refer to itself
            // and unsubscribe on its first run.
            Action exitAction = null;
            exitAction = () =>
            {
                anim.Exited -= exitAction;
                _princess.PostStateMachineEventAsync("default");
                // Detached rather than destroyed, then the reference is cleared, so OnSpin has
                // nothing to reset afterwards.
                _gameScene.RemoveChild(_princess, ComponentRemoveMode.Detach);
                _princess = null;
            };
            anim.Exited += exitAction;
            _princess.PostStateMachineEventAsync(PRINCESS_ANIM_ID);
        }

        public float PrincessAnimationDuration()
        {
            return PRINCESS_ANIMATION_DURATION;
        }

        /// <summary>
        /// Reads viewReels as [reel][row] and looks at reels 1, 2 and 3 only, so viewReels needs at
        /// least four reels. Each reel counts once, at its first princess id. If reels 1 and 3 show
        /// id 2 and reel 2 shows none, the count is 2 and the result is false.
        /// </summary>
        public bool IsBigPrincessIconNeed(List<List<int>> viewReels)
        {
            int princessItemsCount = 0;

            for (int reelIndex = 1; reelIndex < MAX_PRINCESS_ITEMS_COUNT + 1; reelIndex++)
            {
                for (int i = 0; i < viewReels[reelIndex].Count; i++)
                {
                    if (_PRINCESS_ID.Contains(viewReels[reelIndex][i]))
                    {
                        princessItemsCount++;
                        break;
                    }
                }
            }

            return princessItemsCount == MAX_PRINCESS_ITEMS_COUNT;
        }

        /// <summary>
        /// Looked up from the game scene on first access and cached; a null result is tried again
        /// on the next access.
        /// </summary>
        private SceneObject FreeSpinsBg
        {
            get
            {
                if (_freeSpinsBg == null)
                {
                    _freeSpinsBg = _gameScene.GetFreeSpinsBackground();
                }
                return _freeSpinsBg;
            }
        }

        /// <summary>
        /// The first sound object under the free-spins background. When it is first found, it is
        /// stopped and moved to the game scene. If none exists the getter returns null and searches
        /// again next time.
        /// </summary>
        private BaseSoundSceneObject FreeSpinsBgSound
        {
            get
            {
                if (_freeSpinsBgSound == null && FreeSpinsBg != null)
                {
                    _freeSpinsBgSound = FreeSpinsBg.FindByType<BaseSoundSceneObject>().FirstOrDefault();
                    if (_freeSpinsBgSound != null)
                    {
                        ExtractFreeSpinsBgSound();
                    }
                }

                return _freeSpinsBgSound;
            }
        }

        private void ExtractFreeSpinsBgSound()
        {
            // Reached only after the getter cached the sound, so this reads the cached object and
            // does not search again.
            if (FreeSpinsBgSound == null)
            {
                return;
            }
            FreeSpinsBgSound.Stop();
            // After this move the sound is a direct child of the game scene, no longer part of the
            // background.
            FreeSpinsBg.RemoveChild(FreeSpinsBgSound);
            _gameScene.AddChild(FreeSpinsBgSound);
        }
    }
}
