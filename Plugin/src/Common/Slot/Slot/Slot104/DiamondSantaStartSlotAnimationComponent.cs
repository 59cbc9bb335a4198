/*
 * Shows a start popup once, when the game state machine first goes from init to idle. The popup is
 * disposed when a spin request or bonus recovery begins, or when the component unloads. The scene
 * is built in Load and the handlers are attached in Subscribe. A fade object sits under the popup
 * while its "anim" state's enter action runs, with popup opened and closed messages sent around
 * it.
 */
using Slots.Common.Utils;
using Evtero.Actions;
using Evtero.SceneV2.Resource;
using Evtero.Scene;
using Evtero.States;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Evtero;
using Plugin.Common.Slot.Components;
using XLog;
using Plugin.Common.Slot.Events;

namespace Plugin.Common.Slot.Slot.Slot104
{
    internal class DiamondSantaStartSlotAnimationComponent : SlotComponent
    {
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private LoadContext _loadContext;
        private SceneObject _scene;

        public override void Load(LoadContext context)
        {
            _gameStateMachine = context.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();

            _scene = LoadStartScene(context);

            _loadContext = context;
        }

        private SceneObject LoadStartScene(LoadContext context)
        {
            var scene = context.ContentManager.Load<SceneResource>(@"slot/popups/start-slot/scene.object");
            return context.SceneBuilder.BuildSceneObject<SceneObject>((FastString)"root", scene);
        }

        public override void Subscribe()
        {
            _gameStateMachine.InitToIdle.Triggered += InitToIdleOnTriggered;
            _gameStateMachine.MakeRequest.Entered += FreeResources;
            _gameStateMachine.BonusRecovery.Entered += FreeResources;
        }

        public override void Unload(LoadContext context)
        {
            FreeResources();
        }

        private void InitToIdleOnTriggered(Evtero.Events.Event @event)
        {
            // Unsubscribing first limits the popup to the first trigger.
            _gameStateMachine.InitToIdle.Triggered -= InitToIdleOnTriggered;
            ShowStartScene();
        }

        private void ShowStartScene()
        {
            var anim = _scene.StateMachine.FindStateById<State>((FastString)"anim");

            var fade = new FadeSceneObject(_scene.Game, _scene.ContentManager, 0.75f);

            // Each handler variable is declared null before it is assigned, so the lambda can
            // remove itself from the enter action after its first call.
            System.Action beginning = null;
            beginning = new System.Action(() =>                                              
                {
                    this.MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>(null);
                    _scene.AddChild(fade); 
                    anim.EnterAction.Beginning -= beginning; });

            System.Action done = null;
            done = new System.Action(() =>
            {
                this.MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>(null);
                _scene.RemoveChild(fade);
                anim.EnterAction.Done -= done; });

            anim.EnterAction.Beginning += beginning;
            anim.EnterAction.Done += done;

            _loadContext.Scene.AddChild(_scene);
        }

        /// <summary>
        /// Can run several times, from MakeRequest, BonusRecovery and Unload; clearing the fields
        /// makes later calls skip the removal. Removing the InitToIdle handler here also stops
        /// ShowStartScene from running after _scene has been cleared.
        /// </summary>
        private void FreeResources()
        {
            if (_gameStateMachine != null)
            {
                _gameStateMachine.InitToIdle.Triggered -= InitToIdleOnTriggered;
                _gameStateMachine.MakeRequest.Entered -= FreeResources;
                _gameStateMachine.BonusRecovery.Entered -= FreeResources;
            }

            if (_scene != null)
            {
                _loadContext.Scene.RemoveChild(_scene, ComponentRemoveMode.Dispose);
                _loadContext = null;
                _scene = null;
            }
        }
    }
}
