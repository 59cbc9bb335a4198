/*
 * Starts the free-spin intro from the scatter step only for free spins without a scatter; every
 * other scatter action finishes at once.
 */
namespace Plugin.VideoSlot
{
    using ValvoRix.Infrastructure.Sound;
    using ValvoRix.Infrastructure.State;
    using Evtero;
    using Evtero.AudioPlayers;
    using Evtero.Scene;
    using Plugin.Common;
    using Slots.Common;
    using Slots.Common.Plugin;

    public class VideoSlot28 : Plugin.VideoSlot.VideoSlotPlugin
    {
        public VideoSlot28(GameService gameService, Slots.Common.DeviceInfo.UserSettings userSettings, GameSession gameSession) : 
            base(28, gameService, userSettings, gameSession, true)
        {
        }

        protected override void OnStartScatter(IScattterAction action)
        {
            if (SpinResultHelper.IsFreeSpinsWithoutScatter(this, this.m_spinResult))
            {
                // Equal counts, for example 10 of 10, select the "freespins" state; any other pair
                // selects "freespins_add".
                string nameState = (this.m_spinResult.totalFreeSpins == this.m_spinResult.freeSpins) ? "freespins" : "freespins_add";
                this.ShowFreeSpinIntroPopup(action, false, nameState);
            }
            else
            {
                action.Finish();
            }
        }
    }
}
