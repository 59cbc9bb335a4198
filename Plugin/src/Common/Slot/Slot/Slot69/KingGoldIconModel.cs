/*
 * Builds the icon model with each static and animated icon moved under a wrapper scene object. For
 * icons listed in KingOfGoldConstants, it renames their animations so the gold transition, blink
 * and static animations can be found by name. CreateIcons wraps both variants of the index it is
 * given and, for the animated one, registers actions through CollectActions. Both variants are
 * stored under index minus one.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using BrivaRix.Common.Utils;
using Evtero.Content;

namespace Plugin.Common.Slot.Slot.Slot69
{
    class KingGoldIconModel : DefaultIconModel
    {
        public KingGoldIconModel(SceneObject icons, SceneObject soundsScene, IIconNameConvention nameConvention, List<IconDescr> longIcons, params FastString[] animationNames)
            : base(icons, soundsScene, nameConvention, longIcons, animationNames)
        {
        }

        /// <summary>
        /// Scene objects are looked up by the given index but stored under index - 1, and the
        /// constants list is matched against that shifted index. A missing static or animated
        /// object is skipped.
        /// </summary>
        protected override void CreateIcons(int index, SceneObject icons, SceneObject soundsScene, IIconNameConvention nameConvention, FastString[] animationNames)
        {
            var staticIcon = icons.FindById<SceneObject>(nameConvention.GetName(index, false));
            var animIcon = icons.FindById<SceneObject>(nameConvention.GetName(index, true));

            if (staticIcon != null)
            {
                var wrapObject = CreateReferenceModelSceneObject(staticIcon);
                staticIcons.Add(index - 1, wrapObject);
            }

            if (animIcon != null)
            {
                var wrapObject = CreateReferenceModelSceneObject(animIcon);

                foreach (var animationName in animationNames)
                {
                    CollectActions(index - 1, animIcon, wrapObject, animationName);
                }

                animIcons.Add(index - 1, wrapObject);
            }
        }

        /// <summary>
        /// Detaches the icon from its parent, adds it as a child of the wrapper, and puts the
        /// wrapper where the icon was. Copying DrawOrder keeps the layering. This assumes the
        /// parent is a SceneObject.
        /// </summary>
        private static ReferenceModelSceneObject CreateReferenceModelSceneObject(SceneObject staticIcon)
        {
            var wrapObject = new ReferenceModelSceneObject(staticIcon.Game, null);
            var parent = staticIcon.Parent as SceneObject;

            parent.RemoveChild(staticIcon);
            wrapObject.AddChild(staticIcon);
            parent.AddChild(wrapObject);

            wrapObject.DrawOrder = staticIcon.DrawOrder;

            return wrapObject;
        }

        private void CollectActions(int index, SceneObject animIcon, ReferenceModelSceneObject wrapObject, FastString animName)
        {
            // Listed icons get three fixed renames whatever animName is: default becomes
            // transition, while blink and static keep their names.
            if (KingOfGoldConstants.IconsToBecomeWild.Contains(index))
            {
                CollectGoldTransitionActions(animIcon, wrapObject, FastString.Get("default"), FastString.Get("transition"));
                CollectGoldTransitionActions(animIcon, wrapObject, FastString.Get("blink"), FastString.Get("blink"));
                CollectGoldTransitionActions(animIcon, wrapObject, FastString.Get("static"), FastString.Get("static"));
            }
            else
            {
                CollectActions(wrapObject, animName);
            }
        }

        /// <summary>
        /// Collects the named parallel action, removes the old key from the icon, and registers the
        /// action under the new name on both the icon and the wrapper.
        /// </summary>
        private void CollectGoldTransitionActions(SceneObject icon, ReferenceModelSceneObject wrap, FastString animName, FastString newAnimName)
        {
            var anim = icon.CollectParallelAction(animName);
            icon.Actions.Remove(animName);

            icon.Actions.Add(newAnimName, anim);
            wrap.Actions.Add(newAnimName, anim);
        }
    }
}
