/*
 * Groups four memberless nested message classes; since none carries data, each is told apart only
 * by its type.
 */
namespace Slots.Common.Events
{
    public static class DepositBoxEvents
    {
        public class DepositBoxBuyFromTooltipEvent
        {
        }

        public class DepositBoxBuyFromScreenEvent
        {
        }

        public class OnDepositBoxWidgetClickEvent
        {
        }

        public class DepositBoxOnTheWayEvent
        {
        }
    }
}
