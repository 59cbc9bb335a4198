/*
 * Replaces each icon's named animation with the parallel action gathered from its scene and also
 * registers a RepeatAction wrapping it under "repeated". Icons other than indices 1 and 2 get that
 * action's duration doubled.
 */
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot96
{
	internal class SweetDoublesIconModel : RightIconModel
	{		
		private readonly int[] _oneTimePlayedIcons = new[] {1, 2};
		
		public SweetDoublesIconModel(SceneObject iconsScene, 
										SceneObject soundsScene, 
										IIconNameConvention nameConvention, 
										params FastString[] animationNames) : base(iconsScene, soundsScene, nameConvention, animationNames)
		{

		}
		
		#region override
		
		protected override void CollectActions(SceneObject icon, FastString animName, int index)
		{
			var parallel = icon.CollectParallelAction(animName);
			//последующие запуски анимаций будут выолняются из словаря actions			
			//поэтому надо добавить расширенное действие
			icon.Actions.Remove(animName);
			// Removing first frees the key so Add can store the new action even when an entry for
			// the name already exists.
			icon.Actions.Add(animName, parallel);
			if (!_oneTimePlayedIcons.Contains(index))
			{
				parallel.Duration *= 2;
			}
			icon.Actions.Add("repeated", new RepeatAction(parallel));
		}

		#endregion
	}
}
