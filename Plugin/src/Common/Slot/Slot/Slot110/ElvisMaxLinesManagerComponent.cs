/*
 * On initialization, sets the bet manager to its maximum line count. It then publishes
 * LinesChanged with the new line count and total feature value, with Draw set to false.
 */
using Plugin.Common.Slot.Components;

namespace Plugin.Common.Slot.Slot.Slot110
{
    internal class ElvisMaxLinesManagerComponent : SlotComponent
    {
        public override void Initialize()
        {
            var betManager = MachineEnvironment.BetManager;
            betManager.SetMaxLines();
            var linesChanged = new Events.BetEvents.LinesChanged(betManager.LinesCount, betManager.TotalFeatureValue) { Draw = false };
            MachineEnvironment.EventAggregator.SendMessageAsync(linesChanged);
        }
    }
}
