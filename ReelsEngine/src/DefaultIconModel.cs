/*
 * Builds lookup tables of icon scene objects and sounds from a scene of icons found by name. For
 * each scene number from 1 up, it finds the static, animated, sticky and long-part objects. It
 * wraps each one in a ReferenceModelSceneObject that takes its place under the old parent, then
 * files the wrapper under a model index one below the scene number. Long icons use keys equal to
 * model index times 100 plus a part number, so Icon must rebuild the same keys when looking them
 * up. Sounds are filed one below the scene number as well.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;

namespace ReelsEngine
{
    public class DefaultIconModel
        : IIconModel
    {
        #region Properties
        protected Dictionary<int, SceneObject> staticIcons = new Dictionary<int, SceneObject>();
        protected Dictionary<int, SceneObject> animIcons = new Dictionary<int, SceneObject>();
        
        protected Dictionary<int, SceneObject> longAnimIcons = new Dictionary<int, SceneObject>();
        protected Dictionary<int, SceneObject> longStaticIcons = new Dictionary<int, SceneObject>();
        protected Dictionary<int, BaseSoundSceneObject> sounds = new Dictionary<int, BaseSoundSceneObject>();

        /// <summary>
        /// Descriptors of multi-cell icons. Their IconIndex values are model indexes and are
        /// compared against index - 1 during construction.
        /// </summary>
        protected List<IconDescr> _longIcons;
        #endregion

        /// <summary>
        /// The key under which CollectActions stores the looping wrapper of the collected
        /// animation.
        /// </summary>
        protected const string REPEATED_NAME = "repeated";

        public DefaultIconModel(SceneObject icons, SceneObject soundsScene, IIconNameConvention nameConvention,
            List<IconDescr> longIcons, params FastString[] animationNames)
        {
            _longIcons = longIcons;
            Init(icons, soundsScene, nameConvention, animationNames);
        }

        #region Methods

        private void Init(SceneObject icons, SceneObject soundsScene, IIconNameConvention nameConvention,
            FastString[] animationNames)
        {
            // The loop bound counts the components of the icons scene object, so scene numbers run
            // up to that count minus one.
            int count = icons.Components.All.Count;

            // First icon is empty
            for (int index = 1; index < count; index++)
            {
                CreateIcons(index, icons, soundsScene, nameConvention, animationNames);
                CreateSounds(index, soundsScene, nameConvention);
            }
        }

        protected virtual void CreateIcons(int index, SceneObject icons, SceneObject soundsScene,
            IIconNameConvention nameConvention, FastString[] animationNames)
        {
            var staticIcon = icons.FindById<SceneObject>(nameConvention.GetName(index, false));
            var animatedIcon = icons.FindById<SceneObject>(nameConvention.GetName(index, true));

            // Sticky animations share animIcons with plain ones under key (index - 1) * 100; for
            // icon 0 that is key 0, so the later animated icon for the same key replaces it.
            var animIcon = icons.FindById<SceneObject>("stickyAnim_" + index);

            if (animIcon != null)
            {
                // The wrapper takes the original's place: the icon is removed with
                // ComponentRemoveMode.Recursive and added under the wrapper. The wrapper then goes
                // under the old parent with the same draw order.
                ReferenceModelSceneObject animIconRef = new ReferenceModelSceneObject(animIcon.Game);
                SceneObject animIconParent = animIcon.Parent as SceneObject;

                animIconParent.RemoveChild(animIcon, ComponentRemoveMode.Recursive);
                animIconRef.AddChild(animIcon);
                animIconParent.AddChild(animIconRef);

                animIconRef.DrawOrder = animIcon.DrawOrder;

                foreach (FastString animation in animationNames)
                {
                    CollectActions(animIconRef, animation);
                }

                animIcons.Add((index - 1) * 100, animIconRef);
            }

            if (staticIcon != null)
            {
                ReferenceModelSceneObject staticIconRef = new ReferenceModelSceneObject(staticIcon.Game);
                SceneObject staticIconParent = staticIcon.Parent as SceneObject;

                staticIconParent.RemoveChild(staticIcon, ComponentRemoveMode.Recursive);
                staticIconRef.AddChild(staticIcon);
                staticIconParent.AddChild(staticIconRef);

                staticIconRef.DrawOrder = staticIcon.DrawOrder;

                // Find all that are long
                if (_longIcons.Any(longIcon => longIcon.IconIndex == index - 1))
                {
                    // Add to long static
                    longStaticIcons.Add((index - 1) * 100 + 1, staticIconRef);
                }
                else
                {
                    // Scene number 4 is filed under key 3 here; had model index 3 been long, it
                    // would have gone to key 301 in longStaticIcons.
                    staticIcons.Add(index - 1, staticIconRef);
                }
            }

            if (animatedIcon != null)
            {
                ReferenceModelSceneObject activeIconRef = new ReferenceModelSceneObject(animatedIcon.Game);
                SceneObject activeIconParent = animatedIcon.Parent as SceneObject;

                activeIconParent.RemoveChild(animatedIcon, ComponentRemoveMode.Recursive);
                activeIconRef.AddChild(animatedIcon);
                activeIconParent.AddChild(activeIconRef);

                activeIconRef.DrawOrder = animatedIcon.DrawOrder;
                
                foreach (FastString animation in animationNames)
                {
                    CollectActions(activeIconRef, animation);
                }

                // This uses the indexer rather than Add, so an existing key is overwritten without
                // an exception.
                animIcons[index - 1] = activeIconRef;
            }

            if (_longIcons.Any(longIcon => longIcon.IconIndex == index - 1))
            {
                // The part range uses the longest Length among all long icons, not this icon's own
                // length; parts missing from the scene are simply skipped.
                var maxIconLength = _longIcons.Max(longIcon => longIcon.Length);
                
                for (int j = 0; j <= maxIconLength; j++)
                {
                    // Parts are named like the animated icon plus an underscore and the part
                    // number. For scene icon 4 (model index 3), part 2 is filed under key 302.
                    var iconPart = icons.FindById<SceneObject>(nameConvention.GetName(index, true) + "_" + j);

                    if (iconPart != null)
                    {
                        int desiredIndex = (index - 1) * 100 + j;

                        ReferenceModelSceneObject activeIconPartRef = new ReferenceModelSceneObject(iconPart.Game);
                        SceneObject activeIconPartParent = iconPart.Parent as SceneObject;

                        activeIconPartParent.RemoveChild(iconPart, ComponentRemoveMode.Recursive);
                        activeIconPartRef.AddChild(iconPart);
                        activeIconPartParent.AddChild(activeIconPartRef);

                        activeIconPartRef.DrawOrder = iconPart.DrawOrder;

                        foreach (FastString animation in animationNames)
                        {
                            CollectActions(activeIconPartRef, animation);
                        }

                        longAnimIcons.Add(desiredIndex, activeIconPartRef);
                    }
                }
            }
        }

        protected virtual void CreateSounds(int index, SceneObject soundsScene, IIconNameConvention nameConvention)
        {
            var sound = soundsScene.FindById<SceneObject>(nameConvention.GetSoundName(index));

            if (sound != null)
            {
                // Only the first component of the sound object is checked; if it is not a
                // BaseSoundSceneObject, no sound is filed.
                var iconSound = sound.Components.All[0] as BaseSoundSceneObject;
                if (iconSound != null)
                {
                    sounds.Add(index - 1, iconSound);
                }
            }
        }

        protected virtual void CollectActions(SceneObject icon, FastString animName)
        {
            // Any action already stored under the animation name is replaced by the collected
            // parallel action.
            var animationAction = icon.CollectParallelAction(animName);
            icon.Actions.Remove(animName);
            icon.Actions.Add(animName, animationAction);

            // This is reassigned for each animation name, so with several names the repeated
            // action loops the last one collected.
            icon.Actions[REPEATED_NAME] = new RepeatAction(animationAction);
        }

        #region Implementation of IIconModel

        /// <summary>
        /// Counts only non-long static icons and ignores the reel index.
        /// </summary>
        public virtual int IconCount(int reelIndex)
        {
            return staticIcons.Count;
        }

        public virtual SceneObject Icon(int iconIndex, bool animated, int reelIndex = 0)
        {
            SceneObject value = null;

            if (animated)
            {
                animIcons.TryGetValue(iconIndex, out value);

                // Long icons are looked up as part 1: model index 3 becomes key 301, which is used
                // only if animIcons had no entry under 3.
                if (_longIcons.Any(longIcon => longIcon.IconIndex == iconIndex))
                {
                    iconIndex = iconIndex * 100 + 1;
                }

                if (value == null)
                {
                    longAnimIcons.TryGetValue(iconIndex, out value);
                }
            }
            else
            {
                staticIcons.TryGetValue(iconIndex, out value);

                if (value == null)
                {
                    // Long static icons are stored only at part key 1, so a long model index 3
                    // maps to 301. A non-long miss retries the same index and stays null.
                    longStaticIcons.TryGetValue(_longIcons.Any(longIcon => longIcon.IconIndex == iconIndex) ? iconIndex * 100 + 1 : iconIndex, out value);
                }
            }

            return value;
        }

        /// <summary>
        /// Returns null when no sound was found for that icon.
        /// </summary>
        public virtual BaseSoundSceneObject GetIconSound(int iconIndex)
        {
            BaseSoundSceneObject soundSceneObject;
            sounds.TryGetValue(iconIndex, out soundSceneObject);

            return soundSceneObject;
        }

        #endregion
        #endregion
    }
}
