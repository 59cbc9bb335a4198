/*
 * Spin/stop footer whose line-button processing is replaced by an empty override, so line buttons
 * get no handling.
 */
using Evtero;
using Evtero.Scene;
using static Plugin.Common.Slot.Events.FooterEvents;
using Slots.Common;

namespace Plugin.Common.Slot.Footer
{
    public class FooterWithouLines : SpinStopFooter
    {
        public FooterWithouLines(SceneObject footerSceneObject, bool autoSpinEnabled, bool isMaxBetEnabled, IEventAggregator eventAggregator)
            : base(footerSceneObject, autoSpinEnabled, isMaxBetEnabled, eventAggregator)
        {
        }

        protected override void ProcessLinesButtons()
        {
            
        }
    }
}
