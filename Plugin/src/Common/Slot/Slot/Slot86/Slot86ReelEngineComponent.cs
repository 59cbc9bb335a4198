/*
 * Sets up this slot's reel engine with two extra icon layers for long icons. When the game scene
 * loads, it creates those layers under their named holders at the position of slot_start.
 * ProcessEnvironment then passes them into Slot86ReelEngine, so it must run after
 * OnGameSceneLoaded or the engine receives null layers. The main, animated and long layers all use
 * Slot86Helper.IconsComparer for draw order.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot.Slot68;

namespace Plugin.Common.Slot.Slot.Slot86
{
	class Slot86ReelEngineComponent : BaseReelEngineComponent
	{
		private IconsSceneObject _longIconSceneObject;
		private IconsSceneObject _longAnimIconSceneObject;

		public override void OnGameSceneLoaded(SceneObject scene)
		{
			base.OnGameSceneLoaded(scene);

			SceneObject symbolsHolder = scene.BFSearch<SceneObject>("icons_holder");
			SceneObject longIconsHolder = scene.BFSearch<SceneObject>("long_icons_holder");
			SceneObject longAnimIconsHolder = scene.BFSearch<SceneObject>("anim_long_icons_holder");

			SceneObject slotStart = symbolsHolder.BFSearch<SceneObject>("slot_start");
			SceneObjectModel slotStartPos = slotStart.Model;

			_longIconSceneObject = new IconsSceneObject(_game);
			// The slot_start model position is copied as is, without any conversion between
			// holders, so both new layers use that same local point inside their own holders.
			_longIconSceneObject.Model.Position = slotStartPos.Position;
			_longIconSceneObject.IconDrawOrderComparer = Slot86Helper.IconsComparer;
			longIconsHolder.AddChild(_longIconSceneObject);

			_longAnimIconSceneObject = new IconsSceneObject(_game);
			_longAnimIconSceneObject.Model.Position = slotStartPos.Position;
			_longAnimIconSceneObject.IconDrawOrderComparer = Slot86Helper.IconsComparer;
			longAnimIconsHolder.AddChild(_longAnimIconSceneObject);
		}


		public override void Initialize()
		{
			MachineEnvironment.IconRenderObject.IconDrawOrderComparer = Slot86Helper.IconsComparer;
			MachineEnvironment.AnimIconRenderObject.IconDrawOrderComparer = Slot86Helper.IconsComparer;
		}

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			environment.ReelEngine = new Slot86ReelEngine(_game, environment.IconRenderObject, environment.AnimIconRenderObject,
				_longIconSceneObject, _longAnimIconSceneObject, environment.IconModel, environment.ReelConfig, environment.IconEnumerator);
		}
	}
}
