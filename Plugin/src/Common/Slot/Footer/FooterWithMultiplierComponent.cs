/*
 * Builds a FooterWithMultiplier for a slot. CreateFooter loads the sound scene, collects four
 * multiplier sounds for MultiplierSoundComponent and builds the free-spins panel. Load later adds
 * that panel to the game scene above the footer.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2.Resource;
using Plugin.Common.Slot.Slot;

namespace Plugin.Common.Slot.Footer
{
	public class FooterWithMultiplierComponent : FooterComponent
	{
		SceneObject _freespinsPanel; 

		protected override SpinStopFooter CreateFooter(Plugin.Common.Slot.Slot.LoadContext context, SceneObject standardFooterScene)
		{
			var resource = context.ContentManager.Load<SceneResource>("slot/sounds.object");
			var soundRoot = context.SceneBuilder.BuildSceneObject<SceneObject>(context.SlotParams.ResourceConvention.RootSceneObjectName, resource);
			
			context.Scene.AddChild(soundRoot);

			List<BaseSoundSceneObject> sounds = new List<BaseSoundSceneObject>();

			for (int i = 0; i < 4; ++i)
			{
				// Collects sounds multiplier_0 to multiplier_3, in that order. The cycle in
				// MultiplierSoundComponent follows this order. Each sound is the first component
				// of its object, and the cast gives null if that component is not a sound.
				sounds.Add(soundRoot.FindById<SceneObject>(FastString.Make(string.Format("multiplier_{0}", i))).Components.All[0] as BaseSoundSceneObject);
			}

			var multiplierSoundComponent = new MultiplierSoundComponent(sounds);


			resource = context.ContentManager.Load<SceneResource>(context.SlotParams.ResourceConvention.FreespinsPanelSceneName);
			// The panel is built here but not yet added to the scene. It becomes the free-spins
			// footer scene.
			_freespinsPanel = context.SceneBuilder.BuildSceneObject<SceneObject>(context.SlotParams.ResourceConvention.RootSceneObjectName, resource);

			return new FooterWithMultiplier(standardFooterScene, context.ResponseWrapper.AutoSpinEnabled, IsMaxBetMode, _freespinsPanel, multiplierSoundComponent, context.EventAggregator);
		}

		public override void Load(Plugin.Common.Slot.Slot.LoadContext context)
		{
			base.Load(context);

		    // _freespinsPanel must already have been built by CreateFooter before this line runs.
		    // Draw order 2 puts the panel on top.
		    _freespinsPanel.DrawOrder = 2;
			context.Scene.AddChild(_freespinsPanel);
		}


	}
}
