/*
 * Slot 39 changes only scatter handling. Free spins won without a scatter open the dimmed intro
 * popup, and any other scatter action finishes at once.
 */
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.VideoSlot
{
    public class VideoSlot39 : VideoSlotPlugin
    {
        public VideoSlot39(GameService gameService, UserSettings userSettings, GameSession gameSession)
            : base(39, gameService, userSettings, gameSession, true)
        {
        }

        protected override void OnStartScatter(IScattterAction action)
        {
            if (SpinResultHelper.IsFreeSpinsWithoutScatter(this, m_spinResult))
            {
                // 10 total with 10 left gives "freespins", while 15 total with 10 left gives
                // "freespins_add".
                var str = m_spinResult.totalFreeSpins == m_spinResult.freeSpins ? "freespins" : "freespins_add";
                // This slot shows the intro popup dimmed.
                ShowFreeSpinIntroPopup(action, true, str);
            }
            else
            {
                // The base scatter handling is never called here.
                action.Finish();
            }
        }

    }
}
