/*
 * Adds a fade overlay to the re-spin start scene, built with a fixed 0.6f argument, as a child of
 * the base scene object. When the last spin result still has re-spins pending, it frees everything
 * instead of initializing. Both paths require a load context.
 */
using Plugin.Common.Slot.EnvironmentComponents;
using Slots.Common.Utils;
using Evtero.Scene;

namespace Plugin.Common.Slot.Slot.Slot74
{
	internal class FadeReSpinStartSlotAnimationComponent : ReSpinStartSlotAnimationComponent
	{
		private FadeSceneObject _fadeScene;

		public FadeReSpinStartSlotAnimationComponent(string animStateName = "anim", bool isPopup = true) : base(animStateName, isPopup)
		{
		}

		public override void Initialize()
		{
			if (_loadContext == null)
			{
				return;
			}

			// A pending re-spin count means resources are released before base initialization, so
			// no scene or fade is created.
			if (_loadContext.ResponseWrapper.GameResponse.lastSpinResult.reSpinCount > 0)
			{
				FreeResources();
				return;
			}

			base.Initialize();
			if (_sceneObject == null)
			{
				return;
			}

			_fadeScene = new FadeSceneObject(_sceneObject.Game, _sceneObject.ContentManager, 0.6f);
			_sceneObject.AddChild(_fadeScene);
		}

		protected override void FreeResources()
		{
			// The fade is detached only while the scene object exists.
			if (_sceneObject != null)
			{
				_sceneObject.RemoveChild(_fadeScene);
				_fadeScene = null;
			}

			base.FreeResources();
		}
	}
}
