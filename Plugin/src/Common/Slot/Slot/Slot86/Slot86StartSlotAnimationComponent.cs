/*
 * Skips the start animation when loading into pending respins.
 */
using Plugin.Common.Slot.Slot.Slot68;

namespace Plugin.Common.Slot.Slot.Slot86
{
	internal class Slot86StartSlotAnimationComponent : Slot68StartSlotAnimationComponent
	{
		public Slot86StartSlotAnimationComponent(string animStateName = "anim", bool isPopup = true) 
			: base(animStateName, isPopup)
		{
		}

		public override void Initialize()
		{
			// Не запускаем анимацию если мы сейчас в фриспинах
			if(_loadContext == null)
			{
				return;
			}

			// A positive respin count frees the animation resources instead of calling
			// base.Initialize.
			if (_loadContext.ResponseWrapper.GameResponse.lastSpinResult.reSpinCount > 0)
			{
				FreeResources();
				return;
			}

			base.Initialize();
		}
	}
}
