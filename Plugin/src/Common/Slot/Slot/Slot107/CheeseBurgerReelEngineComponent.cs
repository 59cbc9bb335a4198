/*
 * After base processing, marks the animation engine inactive in the response holder, turns it off,
 * and makes it the environment's ReelEngine. Components that read MachineEnvironment.ReelEngine,
 * such as the spin animation and the wild swap, then get this engine.
 */
using Plugin.Common.Slot.MultiEngine;

namespace Plugin.Common.Slot.Slot.Slot107
{
    internal class CheeseBurgerReelEngineComponent : MultiEngineReelEngineComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            base.ProcessEnvironment(environment);
            var multiEnvironment = (MultiEngineMachineEnvironment)environment;
            var reelEngine = multiEnvironment.MultiReelEngines.ReelEngines[CheeseBurgerConstants.AnimEngineIndex];
            multiEnvironment.MultiResponseHolder.IsActiveEngines[CheeseBurgerConstants.AnimEngineIndex] = false;
            //Выключаем анимационный движок
            reelEngine.Active = false;
            environment.ReelEngine = reelEngine;
        }
    }
}
