/*
 * Keeps the load context and slot scene from Load. Once the environment is processed, it looks up
 * the scene object with id big_video_holder, which is the object the big video is placed under.
 * Load must run before ProcessEnvironment, since the lookup goes through the stored scene.
 */
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using Evtero.Events;
using Evtero.Scene;
using Plugin.VideoSlot;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot;



namespace Plugin.Common.Slot.Slot
{
	internal class BigVideoActionPlanBuilderComponent : BaseActionPlanBuilderComponent {
        private const string BIG_VIDEO_HOLDER = "big_video_holder";

        protected SceneObject _slotScene;
        protected LoadContext _context;
        protected SceneObject _bigVideoHolder;

        public override void Load(LoadContext context) {
            base.Load(context);
            _context = context;
            _slotScene = context.Scene;
        }

        public override void ProcessEnvironment(MachineEnvironment environment) {
            _bigVideoHolder = _slotScene.FindById<SceneObject>(BIG_VIDEO_HOLDER);
        }
    }
}
