/*
 * Prepares anticipators for a multi-engine machine. It takes the column count from the first
 * engine's slot params, runs the base setup, then hands every engine the environment's one
 * AnticipatorActivator list.
 */
using System.Collections.Generic;
using Plugin.Common.Slot.MultiEngine;
using Plugin.Common.Slot.Slot;
using Evtero;
using ReelsEngine;


namespace Plugin.Common.Slot.Slot.Slot107
{
    internal class CheeseBurgerAnticipatorActivatorComponent : AnticipatorsActivatorComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            MultiEngineMachineEnvironment multiEnviroment = (MultiEngineMachineEnvironment)environment;
            // Set before the base call so the column count is already in place while the base
            // setup runs.
            _slotColumns = multiEnviroment.MultiSlotParams.Params[0].SlotColumns;
            base.ProcessEnvironment(environment);

            multiEnviroment.MultiAnticipatorActivators = new IList<IReelAnimationActivator>[multiEnviroment.EnginesCount];

            for (int i = 0; i < multiEnviroment.EnginesCount; i++)
            {
                multiEnviroment.MultiAnticipatorActivators[i] = environment.AnticipatorActivator;
            }
        }
    }
}
