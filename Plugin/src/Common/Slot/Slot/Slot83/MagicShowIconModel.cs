/*
 * Extends the default icon model so that the animated icon at CLONING_MAN_ANIMATION_INDEX gains
 * six named clips. For each pattern name, the matching parallel action is collected from that
 * icon's first component and registered in the animated icon's action table under the same name.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot83
{

    internal class MagicShowIconModel : DefaultIconModel
    {

        public MagicShowIconModel(SceneObject icons, SceneObject soundsScene, IIconNameConvention nameConvention, System.Collections.Generic.List<IconDescr> longIcons, params Evtero.FastString[] animationNames) : base(icons, soundsScene, nameConvention, longIcons, animationNames)
        {
            var animIcon = animIcons[MagicShowConstats.CLONING_MAN_ANIMATION_INDEX];
            // Clips are collected from this child, but they are registered on animIcon itself.
            var icon = animIcon.Components.All[0] as SceneObject;
            CollectAnimation(icon, animIcon, MagicShowConstats.TWINK_PATTERN);
            CollectAnimation(icon, animIcon, MagicShowConstats.DROP0_PATTERN);
            CollectAnimation(icon, animIcon, MagicShowConstats.DROP1_PATTERN);
            CollectAnimation(icon, animIcon, MagicShowConstats.DEFAULT_PATTERN);
            CollectAnimation(icon, animIcon, MagicShowConstats.FINAL_ANIM_PATTERN);
            // Only the static clip is cycled; the other five play once.
            CollectAnimation(icon, animIcon, MagicShowConstats.STATIC_PATTERN, true);
        }

        private static void CollectAnimation(SceneObject icon, SceneObject animIcon, string animName, bool isCycled = false)
        {
            var twinkAction = icon.CollectParallelAction(new FastString(animName));
            // Wrapping in RepeatAction makes the clip loop instead of ending after one pass.
            if (isCycled)
            {
                animIcon.Actions.Add(new FastString(animName), new RepeatAction(twinkAction));
            }
            else 
            {
                animIcon.Actions.Add(new FastString(animName), twinkAction);
            }
        }
    }
}
