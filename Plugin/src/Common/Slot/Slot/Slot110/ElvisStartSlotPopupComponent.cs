/*
 * Extends the start popup with an intro for the elvis object, a tooltip and a start sound. Load
 * must run before Initialize, because Initialize searches the scenes that Load stores. The sound
 * is added to the tickable object so it receives updates. ShowPopup hides elvis and plays the
 * sound before the base popup. After the base popup's task completes, it starts the elvis
 * animation and shows the tooltip.
 */
using System.Linq;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Scene;

namespace Plugin.Common.Slot.Slot.Slot110
{
    internal class ElvisStartSlotPopupComponent : StartSlotPopupComponent
    {
        private SceneObject _slotScene;
        private SceneObject _elvis;
        private SceneObject _tooltip;
        private SceneObject _soundsScene;
        private BaseSoundSceneObject _startSound;
		private TickableObject _tickable;

        public ElvisStartSlotPopupComponent() : base("default", "slot/popups/start-slot/scene.object")
        {
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _slotScene = context.Scene;
            _soundsScene = context.SoundsScene;
			_tickable = context.Tickable;
        }

        public override void Initialize()
        {
            base.Initialize();
            _elvis = _slotScene.BFSearch<SceneObject>("elvis");
            _tooltip = _slotScene.BFSearch<SceneObject>("tooltip");
            // First() throws if the start_slot object has no sound component.
            _startSound = _soundsScene.BFSearch<SceneObject>("start_slot").FindByType<BaseSoundSceneObject>().First();
			_tickable.AddChild(_startSound);
        }

        protected override async Task ShowPopup(bool isPossibleClose)
        {
            _elvis.PostStateMachineEvent("hide_elvis");
            _startSound.Play();
            await base.ShowPopup(isPossibleClose);
            _elvis.PostStateMachineEvent("start_anim");
            _tooltip.PostStateMachineEvent("show");
        }
    }
}
