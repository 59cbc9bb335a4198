/*
 * Builds one icon model per engine, all over the same icon scene object. CreateIconModel loads the
 * icon scene resource, builds and initializes the shared icons and creates the name convention.
 * DefineIconModel then stores one model per slot-params entry in the environment's MultiIconModels
 * and returns the first as this component's model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot;
using Plugin.VideoSlot;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.ReelsSceneObjects;
using Evtero.SceneV2.Resource;
using Evtero.Scene;
using Evtero;

namespace Plugin.Common.Slot.MultiEngine
{
	internal class MultiEngineIconModelComponent : DefaultIconModelComponent
	{
		private IResourceNameConvention _resourceConvention;
		private DefaultIconNameConvention _nameConvention;

		protected override IIconModel CreateIconModel()
		{
			_resourceConvention = _slotParams.ResourceConvention;

			var iconsResource = _contentManager.Load<SceneResource>(_resourceConvention.IconsSceneName);
			_icons = _sceneBuilder.BuildSceneObject<SceneObject>(_resourceConvention.RootSceneObjectName, iconsResource);
			InitializeIcons();

			_nameConvention = new DefaultIconNameConvention(_resourceConvention.StaticIconNamePattern, _resourceConvention.AnimIconNamePattern);

			var multiEnvironment = MachineEnvironment as MultiEngineMachineEnvironment;
			
			return DefineIconModel(multiEnvironment);
		}

		IIconModel DefineIconModel(MultiEngineMachineEnvironment multiEnvironment)
		{
			var models = new List<IIconModel>();
			
			for (int i = 0; i < multiEnvironment.MultiSlotParams.Params.Count; i++)
			{
				models.Add(CreateCurrentIconModel(i));
			}
			multiEnvironment.MultiIconModels = new ReadOnlyCollection<IIconModel>(models);
			
			// Engine 0's model is returned, so Params needs at least one entry; an empty list
			// makes this index throw.
			return models[0];
		}
		
		/// <summary>
		/// The default ignores engineIndex, so every engine gets an equal RightIconModel;
		/// subclasses can vary it per engine.
		/// </summary>
		protected virtual IIconModel CreateCurrentIconModel(int engineIndex)
		{
			return new RightIconModel(_icons, _scene, _nameConvention, _resourceConvention.AnimationName);
		}
	}
}
