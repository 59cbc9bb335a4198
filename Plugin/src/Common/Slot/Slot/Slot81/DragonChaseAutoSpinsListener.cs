/*
 * Swaps in the Dragon Chase auto-spin animations. The idle-to-request transition builds a
 * start-spin plan. The regular-spin-to-idle transition builds an auto-spin line animation from the
 * finished spin's win lines and view reels.
 */
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot.Slot57;

namespace Plugin.Common.Slot.Slot.Slot81
{
	internal class DragonChaseAutoSpinsListener : AutoSpinGameLogicComponentListener
	{
		public DragonChaseAutoSpinsListener(FooterComponent footerComponent) : base(footerComponent)
		{
		}

		protected override void CreateAutoSpinAnimation()
		{
			// Each lambda only runs when its transition invokes it, so the configs and sound model
			// are read at that point rather than here.
			_gameStateMachine.IdleToMakeRequest.SetLazyAnimation(() => _actionPlanBuilder.BuildStartSpinPlan(_reelsGame.GameConfig.RegularSpinConfig, _reelsGame.GameEnvironment.FreeSpinSoundModel, _reelsGame.GameConfig.AnticipationConfig));

			_gameStateMachine.RegularSpinToIdle.SetLazyAnimation(r => _actionPlanBuilder.BuildAutoSpinsLineAnimation(r.WinLines, r.ViewReels, _reelsGame.GameConfig.FreeSpinConfig, _reelsGame.GameEnvironment.FreeSpinSoundModel));
		}
	}
}
