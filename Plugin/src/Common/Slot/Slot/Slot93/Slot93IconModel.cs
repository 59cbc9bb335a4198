/*
 * Registers each icon's animation under the requested name, plus a looping "repeated" copy. When
 * that animation is missing, it falls back to the icon's "anim" action and files the "flash"
 * action as "anticipation", which the action plan builder starts on icon 1.
 */
namespace Plugin.Common.Slot.Slot.Slot93
{
    using System.Collections.Generic;

    using Evtero;
    using Evtero.Actions;
    using Evtero.Scene;

    using ReelsEngine;

    internal class Slot93IconModel : DefaultIconModel
    {
        private const string ANIM_NAME = "anim";

        private const string FLASH_NAME = "flash";

        public const string ANTICIPATION_NAME = "anticipation";

        public Slot93IconModel(
            SceneObject icons,
            SceneObject soundsScene,
            IIconNameConvention nameConvention,
            List<IconDescr> longIcons,
            params FastString[] animationNames)
            : base(icons, soundsScene, nameConvention, longIcons, animationNames)
        {
        }

        protected override void CollectActions(SceneObject icon, FastString animName)
        {
            var paralAction = icon.CollectParallelAction(animName);
            // A non-negative duration is taken as a usable action under animName, which then
            // replaces the entry of that name.
            if (paralAction.Duration >= 0)
            {
                icon.Actions.Remove(animName);
                icon.Actions.Add(animName, paralAction);
                icon.Actions[(FastString)"repeated"] = new RepeatAction(paralAction);
            }
            else
            {
                // Otherwise the "anim" action moves under animName and "flash" moves under
                // ANTICIPATION_NAME, and both old keys are removed.
                paralAction = icon.CollectParallelAction((FastString)ANIM_NAME);
                icon.Actions.Remove((FastString)ANIM_NAME);
                icon.Actions.Add(animName, paralAction);
                icon.Actions[(FastString)"repeated"] = new RepeatAction(paralAction);

                paralAction = icon.CollectParallelAction(FLASH_NAME);
                icon.Actions.Remove(FLASH_NAME);
                icon.Actions[ANTICIPATION_NAME] = paralAction;
            }
        }
    }
}
