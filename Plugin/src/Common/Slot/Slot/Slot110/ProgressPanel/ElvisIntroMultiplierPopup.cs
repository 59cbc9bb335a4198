/*
 * A popup whose completion task finishes when the enter action of its "intro" state reports Done.
 */
using Evtero.Content;
using Evtero.Scene.Widgets;
using Evtero.Scene;
using Evtero.SceneV2;
using Plugin.Common.Slot.Components.PopupsComponents;

namespace Plugin.Common.Slot.Slot.Slot110.ProgressPanel
{
    internal class ElvisIntroMultiplierPopup : BaseSlotPopup
    {
        private readonly Evtero.States.State _animState;
        private const string SCENE_PATH = "slot/popups/progressbar/intro/scene.object";

        public ElvisIntroMultiplierPopup(IContentManager contentManager, SceneBuilder builder) : base(contentManager, builder, SCENE_PATH)
        {
            _animState = RootSceneObject.StateMachine.FindStateById<Evtero.States.State>("intro");
            // Passes delegates that add and remove the Done handler, plus a callback that
            // completes the task. TrySetResult does not throw if the task is already complete.
            Utils.SubscribeFireOnceEvent(action => _animState.EnterAction.Done += action,
                action => _animState.EnterAction.Done -= action,
                () => TaskCompletionSource.TrySetResult(true));
        }
    }
}
