/*
 * Builds one anticipation activator per anticipation icon and stores the list on the machine
 * environment. Each activator combines two AnticipatorActivator instances, both filled from
 * breadth-first searches of the slot scene. In the first, every reel slot points at the shared
 * "anticipation_1" object. The second holds the per-reel "reel_N_anticipation_1" objects.
 */
using System.Collections.Generic;

using Evtero.Scene;

using Plugin.Common.Slot.EnvironmentComponents;

using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenAnticipatorsActivatorComponent : AnticipatorsActivatorComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            var anticipationActivators = new List<IReelAnimationActivator>(_anticipationIcons.Length);

            SceneObject winHelpTrigger = _slotScene.BFSearch<SceneObject>("anticipation_1");
            _tickable.AddChild(winHelpTrigger);

            for (int i = 0; i < _anticipationIcons.Length; i++)
            {
                var triggers = new SceneObject[_slotColumns];
                var expectedTriggers = new SceneObject[_slotColumns];
                for (int reel = 0; reel < _slotColumns; reel++)
                {
                    expectedTriggers[reel] = winHelpTrigger;
                    triggers[reel] = _slotScene.BFSearch<SceneObject>(string.Format("reel_{0}_anticipation_1", reel));
                    // The same named objects are looked up for every icon, so they are added to
                    // the tickable only on the first pass. With 5 columns, that adds 5 children
                    // once.
                    if (i == 0) _tickable.AddChild(triggers[reel]);
                }

                var anticipator = new CompositeReelAnimationActivator(
                    new AnticipatorActivator(expectedTriggers),
                    new AnticipatorActivator(triggers));

                anticipationActivators.Add(anticipator);
            }

            environment.AnticipatorActivator = anticipationActivators;
        }
    }
}
