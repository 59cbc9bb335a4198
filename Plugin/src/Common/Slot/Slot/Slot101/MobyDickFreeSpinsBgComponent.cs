/*
 * Extends the free-spins background switch so that the scene object named "separators" also
 * receives FREE_SPINS_BG or ORDINARY_SPINS_BG. This happens whenever the base shows or hides the
 * free-spins background.
 */
using Evtero.Scene;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot101
{
    internal class MobyDickFreeSpinsBgComponent : AdditionalFreeSpinsBgComponent
    {
        private SceneObject _separators;

        public override void Initialize()
        {
            base.Initialize();
            // Initialize must run before any show or hide, because both post events to
            // _separators.
            _separators = _scene.BFSearch<SceneObject>("separators");
        }

        protected override void ShowFreeSpinsBg()
        {
            base.ShowFreeSpinsBg();
            _separators.PostStateMachineEvent(FREE_SPINS_BG);
        }

        protected override void HideFreeSpinsBg()
        {
            base.HideFreeSpinsBg();
            _separators.PostStateMachineEvent(ORDINARY_SPINS_BG);
        }
    }
}
