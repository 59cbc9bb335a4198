/*
 * Runs slot 36 (0x24) with its own Slot36 view and no sound on stop. Free spins won without a
 * scatter open the undimmed intro popup, named by whether spins were added, and any other scatter
 * action finishes at once.
 */
using Evtero.Scene;
using Evtero.Scene.Resource;
using Slots.Common;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using Evtero.Scene.Widgets;

namespace Plugin.VideoSlot
{
	public class VideoSlot36 : VideoSlotPlugin
	{
		/// <summary>
		/// 0x24 is 36 in decimal, the game id given to the base.
		/// </summary>
		public VideoSlot36(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession) : base(0x24, gameService, userSettings, gameSession, true)
		{
		}

		protected override void OnStartScatter(IScattterAction action)
		{
			if (SpinResultHelper.IsFreeSpinsWithoutScatter(this, this.m_spinResult))
			{
				// "freespins_add" applies when the total differs from the remaining spins, meaning
				// spins were added on.
				string nameState = (this.m_spinResult.totalFreeSpins != this.m_spinResult.freeSpins) ? "freespins_add" : "freespins";
				// With 10 total and 10 remaining this opens "freespins"; with 15 total and 10
				// remaining it opens "freespins_add".
				this.ShowFreeSpinIntroPopup(action, false, nameState);
			}
			else
			{
				// The base scatter handling is skipped entirely here.
				action.Finish();
			}
		}
		protected override Slot CreateSlot(Slots.Common.SlotsGame game, Evtero.Content.IContentManager commonContentManager)
		{
			return new Slot36(game, commonContentManager);
		}
		protected override void PlayStopPressedSound()
		{
			//empty - no sound
		}
	}
}
