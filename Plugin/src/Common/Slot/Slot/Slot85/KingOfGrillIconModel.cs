/*
 * Extends the default icon model so the animated icon at index 24 carries named grill animations.
 * The constructor takes parallel actions named steak, sausage, rocket and static from that icon's
 * first component and registers each on the icon under the same name.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot85
{
	internal class KingOfGrillIconModel : DefaultIconModel
	{
		public KingOfGrillIconModel(SceneObject icons, SceneObject soundsScene, IIconNameConvention nameConvention, List<IconDescr> longIcons, params FastString[] animationNames)
			: base(icons, soundsScene, nameConvention, longIcons, animationNames)
		{
			SceneObject sceneObject = animIcons[24];
			SceneObject container = sceneObject.Components.All[0] as SceneObject;
			CollectAnimation(container, sceneObject, "steak");
			CollectAnimation(container, sceneObject, "sausage");
			CollectAnimation(container, sceneObject, "rocket");
			CollectAnimation(container, sceneObject, "static", true);
		}

		private static void CollectAnimation(SceneObject icon, SceneObject animIcon, string animName, bool isCycled = false)
        {
            var animation = icon.CollectParallelAction(animName);
            if (isCycled)
            {
                // Static is wrapped in RepeatAction so it loops until stopped; the other three
                // play once.
                animIcon.Actions.Add(animName, new RepeatAction(animation));
            }
            else
            {
                animIcon.Actions.Add(animName, animation);
            }
		}
	}
}
