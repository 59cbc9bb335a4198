/*
 * Plays the start-of-slot animation as a popup and releases it in one of two ways: when the state
 * machine's first init response shows a game already in progress, or when a timer set to the
 * longest enter animation or sound runs out. Load must run first, since it subscribes to the
 * InitGame exit. Initialize then centres the popup, adds a fade layer and moves the popup into the
 * first component manager found among the game's components. FreeResources undoes that work.
 */
using System;

using Evtero;
using Evtero.Scene;
using Evtero.SceneV2;

using Plugin.Common.Slot.EnvironmentComponents;

using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

using Slots.Common;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot
{
    [Obsolete("Old start slot animation component. Do not use it.")]
    internal class StartSlotStateMachineAnimationComponent : StartSlotAnimationComponent
    {
        #region Fields

        private FadeSceneObject _fadeScene;
        /// <summary>
        /// Set in Load and cleared in FreeResources.
        /// </summary>
        protected GameStateMachine<SpinResponse> _gameStateMachine;
        /// <summary>
        /// The first game component that implements IComponentManager; it is null when none is
        /// found, or after FreeResources.
        /// </summary>
        private IComponentManager _componentManager;

        #endregion

        #region Ctor

        public StartSlotStateMachineAnimationComponent(string animStateName = "anim", bool isPopup = true)
            : base(animStateName, isPopup)
        {
        }

        #endregion

        #region IComponent impl

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _gameStateMachine = context.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _gameStateMachine.InitGame.ParamedExited += (current, previous) => OnInitGame(current);
        }

        public override void Initialize()
        {
            base.Initialize();
            // Non-popup instances, and ones without a scene object, keep only the base behaviour.
            if (_sceneObject == null || !_isPopup)
            {
                return;
            }

            _sceneObject.CenterSceneFullPosition();
            _fadeScene = new FadeSceneObject(_sceneObject.Game, _sceneObject.ContentManager);
            _sceneObject.AddChild(_fadeScene);

            // Each cast result overwrites the field. If no component matches, the field ends as
            // null and the popup stays under its original parent.
            for (int i = 0; i < _sceneObject.Game.Components.All.Count; ++i)
            {
                _componentManager = _sceneObject.Game.Components.All[i] as IComponentManager;
                if (_componentManager != null)
                {
                    var scene = _sceneObject.Parent as SceneObject;
                    scene?.RemoveChild(_sceneObject);

                    // The popup is detached from its scene parent and then registered with the
                    // manager in Draw mode.
                    _componentManager.Add(_sceneObject, new ComponentOption {Mode = Mode.Draw});
                    break;
                }
            }
        }

        #endregion

        #region Private methods

        private void OnInitGame(SpinResponse response)
        {
            // A collapsing, bonus, scatter or re-spin state at start frees the popup at once
            // instead of waiting for the timer.
            if (response.IsCollapsing || response.IsBonus || response.IsScatter || response.ReSpinCount > 0)
            {
                FreeResources();
            }
        }

        protected override void StartFreeResourceTimer()
        {
            // Missing states count as zero. For example, an animation of 1.5 and a sound of 2.0
            // give a 2.0 timer, and with both at zero no timer is created.
            MaxAnimTime = Math.Max(_animState?.EnterAction.Duration ?? 0.0f, _soundState?.EnterAction.Duration ?? 0.0f);
            if (MaxAnimTime > 0.0f)
            {
                FreeResoursesTimer = new GameTimer(MaxAnimTime, GameTimer.TimerMode.One);
                FreeResoursesTimer.Elapsed += AnimationCompleted;
            }
        }

        protected virtual void AnimationCompleted()
        {
            if (FreeResoursesTimer != null)
            {
                // The handler detaches itself from the timer first, then releases resources.
                FreeResoursesTimer.Elapsed -= AnimationCompleted;
            }
            FreeResources();
        }

        protected override void FreeResources()
        {
            if (_sceneObject != null)
            {
                // Removes the popup from the manager and destroys the fade layer. The base cleanup
                // runs last, after these references are cleared.
                _componentManager?.Remove(_sceneObject);
                _sceneObject.RemoveChild(_fadeScene, ComponentRemoveMode.CancelAndDestroy);
                _fadeScene = null;
            }
            _gameStateMachine = null;
            _componentManager = null;
            base.FreeResources();
        }

        #endregion
    }
}
