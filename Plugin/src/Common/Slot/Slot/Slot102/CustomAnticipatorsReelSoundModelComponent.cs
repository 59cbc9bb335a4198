/*
 * Builds per-reel anticipation sound tables from scene objects and installs them by wrapping both
 * the regular-spin and free-spin sound models of the machine environment. Load only stores the
 * context, so it must run before ProcessEnvironment, which reads the anticipation icons from the
 * game config.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot.Slot.Slot102
{
    internal class CustomAnticipatorsReelSoundModelComponent : EnvironmentComponent
    {
        private LoadContext _loadContext;

        public override void Load(LoadContext context) => 
            _loadContext = context;

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            List<Dictionary<int, BaseSoundSceneObject>> anticipators = 
                new List<Dictionary<int, BaseSoundSceneObject>>();
            IAnticipationConfig anticipationConfig = _loadContext.ReelsGame.GameConfig.AnticipationConfig;
            SceneObject sceneObject = _loadContext.Scene;
            
            // One table is added per anticipation icon in config order, even when it stays empty.
            // This keeps each list index equal to the anticipator number that GetAnticipatorSound
            // receives.
            for (int i = 0; i < anticipationConfig.AnticipationIcons.Length; i++)
            {
                int icon = anticipationConfig.AnticipationIcons[i];
                Dictionary<int, BaseSoundSceneObject> sounds = new Dictionary<int, BaseSoundSceneObject>();
                
                // The doubled braces leave a literal {0} placeholder for the column. For example,
                // icon 12 gives anticipationSound_12_{0}, which becomes anticipationSound_12_3 for
                // column 3.
                string searchQuery = $"anticipationSound_{icon}_{{0}}";
                
                for (int j = 0; j < _loadContext.SlotParams.SlotColumns; j++)
                {
                    SceneObject sound = sceneObject.BFSearch<SceneObject>(string.Format(searchQuery, j));
                    // Columns with no matching object get no entry and use the wrapped model's
                    // sound. First throws if a found object has no BaseSoundSceneObject.
                    if (sound != null)
                        sounds[j] = sound.FindByType<BaseSoundSceneObject>().First();
                }
                
                anticipators.Add(sounds);
            }
            
            // Both wrappers share the same tables list.
            environment.RegularSpinSoundModel = new CustomAnticipatorsReelSoundModel(environment.RegularSpinSoundModel, anticipators);
            environment.FreeSpinSoundModel = new CustomAnticipatorsReelSoundModel(environment.FreeSpinSoundModel, anticipators);
        }
    }
}
