/*
 * Extends the default icon model with a gold icon and per-reel wild-transform copies of certain
 * low icons. The constructor wraps the scene's "icon_gold" object and registers it as static icon
 * 99. It then wraps two copies of each transform icon and stores them by icon index and copy, and
 * rebuilds the action tables of the surprise icons' animated objects. Icon returns one of those
 * copies for animated requests on transform icons and defers to the base model for everything
 * else.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot80
{
    internal class WildMonkeysIconModel : DefaultIconModel
    {
        /// <summary>
        /// Kept for CollectActionsForHiIcons, which renames each surprise icon's "anim" action to
        /// the first of these names, so at least one name must be passed.
        /// </summary>
        private readonly FastString[] _animationNames;
        private const int COPY_COUNT = 2;
        /// <summary>
        /// Maps icon index to copy index (0 or 1) to the wrapped scene object; holds only the
        /// copies actually found in the icons scene.
        /// </summary>
        private Dictionary<int, Dictionary<int, ReferenceModelSceneObject>> _lowToWildIcons;

        public WildMonkeysIconModel(SceneObject icons, SceneObject soundsScene, IIconNameConvention nameConvention, 
                                    List<IconDescr> longIcons, params FastString[] animationNames)
            : base(icons, soundsScene, nameConvention, longIcons, animationNames)
        {
            _animationNames = animationNames;

            // Order matters: the last step reads animIcons, which the base constructor must
            // already have filled.
            CreateGoldIcon(99, icons, "icon_gold");
            CreateLowWildsIocns(icons, animationNames);
            CollectActionsForHiIcons();
        }

        private void CollectActionsForHiIcons()
        {
            foreach (int iconIndex in WildMonkeysConstants.SURPRISE_ICONS_INDEXES)
            {
                // Maps a surprise index to its slot in animIcons; for example, index 10 reads
                // animIcons[2].
                int staticIconIndex = iconIndex - 8;
                CollectActions(animIcons[staticIconIndex], new FastString("anim"), _animationNames[0]);
                CollectFeatureActions(animIcons[staticIconIndex]);
            }
        }

        private void CollectFeatureActions(SceneObject icon)
        {
            ParallelAction action = icon.CollectParallelAction(new FastString("feature"));

            // Removing first replaces the key instead of adding it twice. Because CollectActions
            // has just cleared the table, the icon ends with three actions: the renamed animation,
            // "repeated" and "feature".
            icon.Actions.Remove(new FastString("feature"));
            icon.Actions.Add(new FastString("feature"), action);
        }

        protected void CollectActions(SceneObject icon, FastString animName, FastString newAnimName)
        {
            var action = icon.CollectParallelAction(animName);
            // Clearing drops every other action, so afterwards the icon answers only to
            // newAnimName and to "repeated", which loops the same collected action.
            icon.Actions.Clear();
            icon.Actions.Add(newAnimName, action);
            icon.Actions[new FastString("repeated")] = new RepeatAction(action);
        }

        private void CreateLowWildsIocns(SceneObject icons, FastString[] animationNames)
        {
            List<int> transformToWildIconsIndexes = WildMonkeysConstants.TRANSFORM_TO_WILD_ICONS_INDEXES;
            _lowToWildIcons = new Dictionary<int, Dictionary<int, ReferenceModelSceneObject>>(transformToWildIconsIndexes.Count);

            foreach (int iconIndex in transformToWildIconsIndexes)
            {
                _lowToWildIcons[iconIndex] = new Dictionary<int, ReferenceModelSceneObject>();
                for (int copiesIndex = 0; copiesIndex < COPY_COUNT; copiesIndex++)
                {
                    // Copy ids are one-based on the icon: icon index 2, copy 1 looks for
                    // "anim_3_1".
                    var icon = icons.FindById<SceneObject>(new FastString(string.Format("anim_{0}_{1}", iconIndex + 1, copiesIndex)));
                    if (icon != null)
                    {
                        var iconAsReference = new ReferenceModelSceneObject(icon.Game);
                        var iconParent = icon.Parent as SceneObject;
                        // The icon is detached and placed inside the reference wrapper, and the
                        // wrapper takes its place under the same parent with the icon's draw
                        // order, so it renders at the same depth.
                        iconParent.RemoveChild(icon);
                        iconAsReference.AddChild(icon);
                        iconParent.AddChild(iconAsReference);
                        iconAsReference.DrawOrder = icon.DrawOrder;
                        foreach (FastString animationName in animationNames)
                        {
                            // Uses the two-argument CollectActions overload rather than the
                            // three-argument one above, once per animation name.
                            CollectActions(iconAsReference, animationName);
                        }
                        _lowToWildIcons[iconIndex].Add(copiesIndex, iconAsReference);
                    }
                }
            }
        }

        private void CreateGoldIcon(int index, SceneObject icons, string iconName)
        {
            var icon = icons.FindById<SceneObject>(new FastString(iconName));
            if (icon != null)
            {
                // Same wrapping as for the transform copies, but no actions are collected and the
                // wrapper goes into the base staticIcons table.
                ReferenceModelSceneObject iconAsReference = new ReferenceModelSceneObject(icon.Game);
                var iconParent = icon.Parent as SceneObject;
                iconParent.RemoveChild(icon);
                iconAsReference.AddChild(icon);
                iconParent.AddChild(iconAsReference);
                iconAsReference.DrawOrder = icon.DrawOrder;

                staticIcons.Add(index, iconAsReference); 
            }
        }

        public override SceneObject Icon(int iconIndex, bool animated, int reelIndex = 0)
        {
            if (animated && WildMonkeysConstants.TRANSFORM_TO_WILD_ICONS_INDEXES.Contains(iconIndex))
            {
                // Alternates the two copies by reel so neighbouring reels never share one scene
                // object: reels 0, 2 and 4 get copy 0, and reels 1 and 3 get copy 1. Both copies
                // must have been found, or this lookup has no key.
                return _lowToWildIcons[iconIndex][reelIndex % COPY_COUNT];
            }

            return base.Icon(iconIndex, animated, reelIndex);
        }
    }
}
