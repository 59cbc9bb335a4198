/*
 * Loads the anticipator scene from AnticipatorsPath, builds an activator from the anticipator dto,
 * and installs the first activator it returns as the machine's first anticipation activator.
 */
using Plugin.Common.Slot.ReferenceAnticipators;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot101
{
    internal class MobyDickAnticipationActivatorComponent : ReferenceAnticipatorsActivatorComponent
    {
        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _anticipatorsScene = Minigame.SceneHelper.LoadScene(_contentManager, _game, AnticipatorsPath, "root");
            var dto = GetAnticipatorDto();
            var activator = CreateAnticipatorActivator(dto);
            _anticipatorsActivator = dto.AnticipatorsActivator;
            _anticipatorsBgActivator = dto.AnticipatorsBgActivator;
            // Only slot 0 of the environment's activator list is replaced; any other entries stay
            // as they were.
            environment.AnticipatorActivator[0] = activator[0];
        }
    }
}
