/*
 * Reports auto-spin actions to the analytics singleton as they arrive. A long press on spin logs
 * that the auto-spin panel was shown, Start logs the number of spins chosen, and End logs a stop.
 */
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Events;
using static Plugin.Common.Slot.Events.AutoSpinEvents;
using static Plugin.Common.Slot.Events.FooterEvents;
using Slots.Common;
using Slots.Common.Analytics;

namespace Plugin.Common.Slot
{
    public class AutoSpinGoogleAnaliticsComponent : ListenerSlotComponent, IListener<LongSpinPressed>, IListener<Start>, IListener<End>
    {
        #region Implementation of IListener<in LongSpinPressed>

        public void Handle(LongSpinPressed message)
        {
            Analytics.Instance.AutoSpinsPanelIsShown();
        }

        #endregion

        #region Implementation of IListener<in Start>

        public void Handle(Start message)
        {
            Analytics.Instance.AutoSpinsAreChosen(message.Count);
        }

        #endregion

        #region Implementation of IListener<in End>

        public void Handle(End message)
        {
            // A stop is reported only when Count is above zero; an End with Count zero or below
            // sends nothing.
            if (message.Count > 0)
            {
                Analytics.Instance.AutoSpinsAreStopped();
            }
        }

        #endregion
    }
}
