/*
 * Icon model that, per icon index, loads a regular sound from the scene object "<soundName>_0" and
 * an explosion sound from "<soundName>_1". Explosion sounds are kept in a separate dictionary that
 * GetExplodeSound reads.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot57
{
    internal class FreeFallIconModel : DefaultIconModel
    {
        protected Dictionary<int, BaseSoundSceneObject> _bangSounds = new Dictionary<int, BaseSoundSceneObject>();

        public FreeFallIconModel(SceneObject icons, SceneObject soundsScene, 
            IIconNameConvention nameConvention, List<IconDescr> longIcons, params FastString[] animationNames) : 
            base(icons, soundsScene, nameConvention, longIcons, animationNames)
        {
        }

        protected override void CreateSounds(int index, SceneObject soundsScene, IIconNameConvention nameConvention)
        {
            var sceneObject = soundsScene.FindById<SceneObject>((FastString)(nameConvention.GetSoundName(index) + "_0"));
            var explosionSceneObject = soundsScene.FindById<SceneObject>((FastString)(nameConvention.GetSoundName(index) + "_1"));

            // A missing object, or one without components, adds no entry. Only the first component
            // is used, and the `as` cast stores null if it is not a BaseSoundSceneObject.
            if (sceneObject != null && sceneObject.Components.All.Count > 0)
            {
                // Entries are keyed by index - 1, so icon index 1 is stored under key 0.
                // Dictionary.Add throws if the same index is processed twice.
                sounds.Add(index - 1, sceneObject.Components.All[0] as BaseSoundSceneObject);
            }

            if (explosionSceneObject != null && explosionSceneObject.Components.All.Count > 0)
            {
                // Uses the same index - 1 key, so GetExplodeSound must be called with the shifted
                // index.
                _bangSounds.Add(index - 1, explosionSceneObject.Components.All[0] as BaseSoundSceneObject);
            }
        }

        public BaseSoundSceneObject GetExplodeSound(int iconIndex)
        {
            BaseSoundSceneObject result;
            // TryGetValue leaves result null when the index has no explosion sound, so callers get
            // null rather than an exception.
            _bangSounds.TryGetValue(iconIndex, out result);
            return result;
        }
    }
}
