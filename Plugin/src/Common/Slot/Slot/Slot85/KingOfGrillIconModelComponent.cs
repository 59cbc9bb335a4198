/*
 * Builds the icons scene for this slot and wraps it in KingOfGrillIconModel. The scene resource is
 * loaded, its root object is built into _icons and initialized, and a name convention is made from
 * the static and animated name patterns.
 */
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot85
{
	internal class KingOfGrillIconModelComponent : DefaultIconModelComponent
	{
		protected override IIconModel CreateIconModel()
		{
			var sceneResource = _contentManager.Load<SceneResource>(_slotParams.ResourceConvention.IconsSceneName);
			_icons = _sceneBuilder.BuildSceneObject<SceneObject>(_slotParams.ResourceConvention.RootSceneObjectName, sceneResource);
			InitializeIcons();
			var nameConvention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern, _slotParams.ResourceConvention.AnimIconNamePattern);
			return new KingOfGrillIconModel(_icons, _scene, nameConvention, _slotParams.LongIcons, _slotParams.ResourceConvention.AnimationName);
		}
	}
}
