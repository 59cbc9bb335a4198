/*
 * Creates the icon model for this slot. It loads the icon scene resource and builds its root
 * object, then returns a WildQueensSymbolIconModel that is given the super symbols and a single
 * animation name.
 */
using Evtero;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot75
{
	internal class WildQueensIconModelComponent : DefaultIconModelComponent
	{
		#region Other private methods

		/// <summary>
		/// BuildIcons must run before the model is created because it fills _icons, which is passed
		/// to the constructor.
		/// </summary>
		protected override IIconModel CreateIconModel()
		{
			BuildIcons();
			InitializeIcons();
			IIconNameConvention iconNameConvention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern,
				_slotParams.ResourceConvention.AnimIconNamePattern);

			return new WildQueensSymbolIconModel(_icons, _scene, iconNameConvention, _slotParams.SuperSymbols,
					new[] { (FastString)_slotParams.ResourceConvention.AnimationName });
		}

		/// <summary>
		/// The scene resource name and the root object name both come from the slot's resource
		/// convention.
		/// </summary>
		private void BuildIcons()
		{
			var sceneRes = _contentManager.Load<Evtero.SceneV2.Resource.SceneResource>(_slotParams.ResourceConvention.IconsSceneName);
			_icons = _sceneBuilder.BuildSceneObject<Evtero.Scene.SceneObject>(_slotParams.ResourceConvention.RootSceneObjectName, sceneRes);
		}
		#endregion Other private methods
	}
}
