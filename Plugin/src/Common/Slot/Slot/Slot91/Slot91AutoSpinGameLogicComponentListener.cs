/*
 * Extends the shared auto-spin listener for skip mode. While the footer is in skip mode, pressing
 * stop auto-spin does not stop auto-spin; it posts a Resume event carrying the current counter.
 * Handling Resume restores that counter and raises the skip event.
 */
using static Plugin.Common.Slot.Events.FooterEvents;
using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Slot.Slot91;

internal class Slot91AutoSpinGameLogicComponentListener : Slot57.AutoSpinGameLogicComponentListener
{
    private Slot91FooterComponent _footerComponent;

    public Slot91AutoSpinGameLogicComponentListener(Slot91FooterComponent footerComponent) : base(footerComponent)
    {
        _footerComponent = footerComponent;
    }

    public override void Handle(StopAutoSpinPressed message)
    {
        if (!_footerComponent.IsSkipMode)
        {
            base.Handle(message);
            return;
        }
        MachineEnvironment.EventAggregator.SendMessageAsync(new Events.AutoSpinEvents.Resume(_autoSpinCounter));
    }

    public override void Handle(Events.AutoSpinEvents.Resume message)
    {
        _autoSpinCounter = message.Count;
        MachineEnvironment.EventAggregator.SendMessageAsync(new Slot91Events.SkipButtonPressed());
    }
}
