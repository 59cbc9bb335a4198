/*
 * Icon model that, for each icon index, looks up a static icon, an animated icon and a sound by
 * naming-convention names, and caches whichever exist. Each found icon is moved under a
 * ReferenceModelSceneObject wrapper placed where the icon was. Animated icons have each named
 * animation action replaced by a collected ParallelAction, and they may also gain a "repeated"
 * action. Lookups for an index with no entry return null.
 */
using System.Collections.Generic;
using ReelsEngine;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;

namespace Plugin.Common.Slot.Slot
{
    internal class RightIconModel : IIconModel
    {
        protected readonly Dictionary<int, SceneObject> _staticIcons = new Dictionary<int, SceneObject>();
        protected readonly Dictionary<int, SceneObject> _animIcons = new Dictionary<int, SceneObject>();

        protected readonly Dictionary<int, BaseSoundSceneObject> _sounds = new Dictionary<int, BaseSoundSceneObject>();

        public RightIconModel(SceneObject iconsScene, SceneObject soundsScene, IIconNameConvention nameConvention,
            params FastString[] animationNames)
        {
            Init(iconsScene, soundsScene, nameConvention, animationNames);
        }

        private void Init(SceneObject iconsScene, SceneObject soundsScene, IIconNameConvention nameConvention, FastString[] animationNames)
        {
            // Indices run from 0 to the component count of the icons scene, read once before any
            // wrapper is added. Names that are not found for an index are skipped.
            for (int i = iconsScene.Components.All.Count, iconIndex = 0; iconIndex < i; iconIndex++)
            {
                CreateIcons(iconIndex, iconsScene, soundsScene, nameConvention, animationNames);
                CreateSounds(iconIndex, soundsScene, nameConvention);
            }
        }

        private void CreateSounds(int index, SceneObject soundsScene, IIconNameConvention nameConvention)
        {
            // Sounds come from the sounds scene; a found object that yields no sound adds no
            // entry.
            var soundObject = soundsScene.FindById<SceneObject>(nameConvention.GetSoundName(index));
            if (soundObject != null)
            {
                var sound = Utils.GetSound(soundObject);
                if (sound != null)
                {
                    _sounds.Add(index, sound);
                }
            }
        }
        
        private void CreateIcons(int index, SceneObject icons, SceneObject soundsScene, IIconNameConvention nameConvention, params FastString[] animationNames)
        {
            var staticModel = icons.FindById<SceneObject>(nameConvention.GetName(index, false));
            if (staticModel != null)
            {
                _staticIcons.Add(index, WrapIcon(staticModel));
            }

            var animModel = icons.FindById<SceneObject>(nameConvention.GetName(index, true));
            if (animModel != null)
            {
                var wrapIcon = WrapIcon(animModel);
                CollectActions(wrapIcon, animationNames, index);
                _animIcons.Add(index, wrapIcon);
            }
        }

        /// <summary>
        /// The order of steps matters. The wrapper is added to the icon's parent first, so
        /// re.SceneParent is that parent. Then the icon is removed from it and added under the
        /// wrapper, which takes over the icon's draw order.
        /// </summary>
        protected ReferenceModelSceneObject WrapIcon(SceneObject icon)
        {
            var re = new ReferenceModelSceneObject(icon.Game);
            icon.SceneParent.AddChild(re);
            re.SceneParent.RemoveChild(icon);
            re.DrawOrder = icon.DrawOrder;
            re.AddChild(icon);
            return re;
        }
        
        protected void CollectActions(SceneObject icon, FastString[] animationNames, int index = -1)
        {
            foreach (var animName in animationNames)
                CollectActions(icon, animName, index);
        }

        protected virtual void CollectActions(SceneObject icon, FastString animName, int index = -1)
        {
            // The named action is replaced by the parallel action collected under that name. Only
            // the first animation name processed creates "repeated", which repeats that name's
            // action; later names leave "repeated" unchanged.
            ParallelAction collectParallelAction = icon.CollectParallelAction(animName);
            icon.Actions.Remove(animName);
            icon.Actions.Add(animName, collectParallelAction);
            if (!icon.Actions.ContainsKey(FastString.Get("repeated")))
            {
                icon.Actions.Add(FastString.Get("repeated"), new RepeatAction(collectParallelAction));
            }
        }

        public virtual int IconCount(int reelIndex)
        {
            // The static icon count is returned for every reel; reelIndex does not affect it.
            return _staticIcons.Count;
        }

        public virtual SceneObject Icon(int iconIndex, bool animated, int reelIndex = 0)
        {
            SceneObject icon;
            (animated ? _animIcons : _staticIcons).TryGetValue(iconIndex, out icon);
            return icon;
        }

        public virtual BaseSoundSceneObject GetIconSound(int iconIndex)
        {
            BaseSoundSceneObject sound;
            _sounds.TryGetValue(iconIndex, out sound);
            return sound;
        }
    }
}
