/*
 * Plays a start-slot animation scene and an optional sound scene when the slot loads, then removes
 * both. Load builds the two scene objects and looks up their states, and Initialize adds them to
 * the scene, unless the last spin still had free spins, in which case it frees them straight away.
 * A popup animation marks a popup as open and disables the cheat area until its enter action is
 * done. FreeResources removes both objects and is called from Unload, and a timer created in
 * OnSlotStarted attaches it as its Elapsed handler.
 */
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using Evtero.States;
using static Plugin.Common.Slot.Events.SlotEvents;
using Slots.Common;
using System;
using Plugin.Common.Slot.EnvironmentComponents;

namespace Plugin.Common.Slot.Slot
{
    [Obsolete("Old start slot animation component. Do not use it.")]
    class StartSlotAnimationComponent : EnvironmentComponent
    {
        protected SceneObject _sceneObject;
        protected SceneObject _soundObject;
        protected LoadContext _loadContext;
        protected AbstractState _animState, _soundState;
        protected readonly string _animStateName;
        protected GameTimer FreeResoursesTimer;
        protected bool _isPopup;
        private TickableObject _tickable;
        protected float MaxAnimTime;
        /// <summary>
        /// Added to the longer of the two enter-action durations to size the timer; durations of
        /// 2000 and 1500 give a 3000 timer.
        /// </summary>
        private const int ADDITIONAL_FREE_TIME = 1000;

        private bool _isRestoreBonus;

        public StartSlotAnimationComponent(string animStateName = "anim", bool isPopup = true)
        {
            _animStateName = animStateName;
            _isPopup = isPopup;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
        }

        public override void OnSlotStarted()
        {
            base.OnSlotStarted();
            StartFreeResourceTimer();
        }

        public override void Unload(LoadContext context)
        {
            FreeResources();
        }

        public override void Load(LoadContext context)
        {
            // Without a context nothing is built, and Initialize then returns early because
            // _loadContext stays null.
            if (context == null)
                return;
            _loadContext = context;
            _tickable = context.Tickable;

            var sceneResource = context.ContentManager.Load<SceneResource>("slot/popups/start-slot/scene.object");
            _sceneObject = context.SceneBuilder.BuildSceneObject<SceneObject>("root", sceneResource);
            _animState = _sceneObject.StateMachine.FindStateById<State>(_animStateName);
            
            var soundResource = context.ContentManager.Load<SceneResource>("slot/popups/start-slot/sound.object");
            // Without the sound resource, only the animation is played and the timer is sized from
            // the animation duration alone.
            if (soundResource != null)
            {
                _soundObject = context.SceneBuilder.BuildSceneObject<SceneObject>("root", soundResource);
                _soundState = _soundObject.StateMachine.FindStateById<State>("sound");
            }
        }

        public override void Initialize()
        {
            if (_loadContext == null)
                return;
            // An unfinished bonus game marks this as a restore, which suppresses popup objects but
            // not the sound.
            _isRestoreBonus = !_loadContext.ResponseWrapper.GameResponse.bonusGameCompleted;
            // With free spins left in the last spin result nothing is played, and both scene
            // objects are released at once through a call marshalled to the game's context.
            if (_loadContext.ResponseWrapper.GameResponse.lastSpinResult.freeSpins > 0)
            {
                ContextMarshaller.Marshal(MachineEnvironment.Game, () =>
                {
                    FreeResources();
                });
                return;
            }

            if (_sceneObject != null && _animState != null)
            {
                AddPlayObject(_sceneObject, _animState, _isPopup);
            }

            if (_soundObject != null && _soundState != null)
            {
                AddPlayObject(_soundObject, _soundState, false);
            }
        }

        protected virtual void StartFreeResourceTimer()
        {
            MaxAnimTime = Math.Max(_animState != null ? _animState.EnterAction.Duration : 0f, _soundState != null ? _soundState.EnterAction.Duration : 0f);
            FreeResoursesTimer = new GameTimer(MaxAnimTime + ADDITIONAL_FREE_TIME, GameTimer.TimerMode.OneTime);
            FreeResoursesTimer.Elapsed += this.FreeResources;
        }

        private void AddPlayObject(SceneObject sceneObject, AbstractState state, bool isPopup)
        {
            // Only popup objects are skipped on a restore, and the non-popup sound still plays.
            if (_isRestoreBonus & isPopup)
                return;

            // The Done handler undoes this setup: it closes the popup and reactivates the cheat
            // area, or removes the object from the tickable.
            state.EnterAction.Done += () => this.OnObjectPlayOff(sceneObject, state, isPopup);

            // A popup keeps the cheat area inactive while it shows, and a non-popup object is
            // instead ticked through the context's tickable.
            if (isPopup)
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsOpened>();
                MachineEnvironment.CheatArea.Active = false;
            }
            else
            {
                _tickable.AddChild(sceneObject);
            }
            _loadContext.Scene.AddChild(sceneObject);
        }

        private void OnObjectPlayOff(SceneObject sceneObject, AbstractState state, bool isPopup)
        {
            if (isPopup)
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsClosed>();
                MachineEnvironment.CheatArea.Active = true;
            }
            else
            {
                _tickable.RemoveChild(sceneObject);
            }
        }

        protected virtual void FreeResources()
        {
            // The timer handler is detached first, so a later timer firing does not run this
            // method again.
            if (FreeResoursesTimer != null)
            {
                FreeResoursesTimer.Elapsed -= this.FreeResources;
                FreeResoursesTimer = null;
            }

            // For a popup component, PopupIsClosed is sent here whether or not OnObjectPlayOff
            // already sent it.
            if (_isPopup)
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsClosed>();
            }

            if (_loadContext != null && _loadContext.Scene != null)
            {
                if (_sceneObject != null)
                {
                    _loadContext.Scene.RemoveChild(_sceneObject, ComponentRemoveMode.FullyDelete);
                }
                if (_soundObject != null)
                {
                    _loadContext.Scene.RemoveChild(_soundObject, ComponentRemoveMode.FullyDelete);
                }

            }
            // Reactivates the cheat area for the case where the objects are removed before a
            // popup's Done handler has run.
            if (MachineEnvironment != null && MachineEnvironment.CheatArea != null)
            {
                MachineEnvironment.CheatArea.Active = true;
            }

            // With these references cleared, a second call removes nothing more, and a later
            // Initialize returns early.
            _loadContext = null;
            _animState = null;
            _soundState = null;
            _sceneObject = null;
            _soundObject = null;
        }
    }
}
