/*
 * Gives the environment a BaseGameLogic driven by the game scene's frame pulse, which Load
 * captures, so ProcessEnvironment relies on Load having run first.
 */
using Evtero;
using ReelsEngine.BaseGame;

namespace Plugin.Common.Slot.EnvironmentComponents
{
    class BaseGameLogicComponent : EnvironmentComponent
    {
        protected IFramePulse _framePulse;

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            environment.GameLogic = new BaseGameLogic(_framePulse);
        }

        public override void Load(Slot.LoadContext context)
        {
            base.Load(context);
            _framePulse = context.GameScene.FramePulse;
        }
    }
}
