/*
 * Touchable slot that turns on the initial and final videos but not the start-final video, and
 * never treats a win line as a free-spin line.
 */
namespace Plugin.VideoSlot
{
    using Evtero.Content;
    using Slots.Common;
    using Slots.Common.Plugin.Model;
    
    public class Slot8 : TouchableSlot
    {
        #region Constructors
        public Slot8(SlotsGame game, IContentManager commonContentManager) : base(game, commonContentManager)
        {
        }
        #endregion Constructors

        #region Methods
        protected override bool IsNeedInitialVideo()
        {
            return true;
        }

        protected override bool IsNeedFinalVideo()
        {
            return true;
        }

        protected override bool IsNeedStartFinalVideo()
        {
            return false;
        }

        public override bool IsFreeSpinWinLine(SpinResult spinResult, WinLineResult resultWinLine)
        {
           return false;
        }
        #endregion Methods
    }
}
