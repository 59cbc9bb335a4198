using System;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot110
{
    internal class ElvisIconModel : RightIconModel
    {
        /// <summary>
        /// Holds indexes 8 through 12, the five values produced by Range(8, 5).
        /// </summary>
        private readonly int[] _tripleTimePlayedIcons = Enumerable.Range(8, 5).ToArray();

        public ElvisIconModel(SceneObject iconsScene, SceneObject soundsScene, IIconNameConvention nameConvention, params FastString[] animationNames) : base(iconsScene, soundsScene, nameConvention, animationNames)
        {
        }

        /// <summary>
        /// Collects the icon's animation as one parallel action and stores it under the same name.
        /// It also adds a "repeated" action that loops it. Icons whose index is 8 to 12 get a
        /// tripled duration, so every loop of theirs runs three times as long.
        /// </summary>
        protected override void CollectActions(SceneObject icon, FastString animName, int index)
        {
            var parallelAction = icon.CollectParallelAction(animName);
            // The old entry under the same name is removed before the collected parallel action is
            // added in its place.
            icon.Actions.Remove(animName);
            icon.Actions.Add(animName, parallelAction);
            if (_tripleTimePlayedIcons.Contains(index))
            {
                parallelAction.Duration *= 3;
            }
            icon.Actions.Add("repeated", new RepeatAction(parallelAction));
        }
    }
}
