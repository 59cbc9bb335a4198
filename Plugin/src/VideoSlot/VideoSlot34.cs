/*
 * Slot 34 (id 0x22) sets how many cycles the scatter line animation runs after a free spin stops:
 * 1 if any win line is not a scatter line, otherwise 2. For example, scatter-only wins give 2. The
 * base stop handling runs afterwards.
 */
using Slots.Common;
using Slots.Common.Plugin;
using Slots.Common.Utils;
using System.Linq;

namespace Plugin.VideoSlot
{
	public class VideoSlot34 : VideoSlotPlugin
	{
		public VideoSlot34(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession) : base(0x22, gameService, userSettings, gameSession, true)
		{
		}
		protected override void OnSlotStopped()
		{
			if (base.IsFreeSpins(this.m_spinResult) && this.m_spinResult.winLines != null)
			{
				this.m_slot.ScatterLineAnimationCycles = (this.m_spinResult.winLines.Any((Slots.Common.Plugin.Model.WinLineResult p) => !p.scatter) ? 1u : 2u);
			}
			base.OnSlotStopped();
		}
	}
}
