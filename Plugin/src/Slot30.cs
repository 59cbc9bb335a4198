/*
 * Configures a touchable slot with initial and final videos, no start-final video and no final
 * delay, and plays the win video together with its text.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Content;
using Evtero.Scene;
using Plugin.VideoSlot;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin
{
    class Slot30 : TouchableSlot
    {
        public Slot30(SlotsGame game, IContentManager commonContentManager)
            : base(game, commonContentManager)
        {
            
        }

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

        protected override AbstractIntervalAction CreateWinVideoAction(AbstractIntervalAction winVideoAction, AbstractIntervalAction textAppear)
        {
            // Parallel, so the win video and its text run at the same time.
            return new ParallelAction(winVideoAction, textAppear);
        }

        protected override float GetFinalDelay()
        {
            return 0.0f;
        }
    }
}
