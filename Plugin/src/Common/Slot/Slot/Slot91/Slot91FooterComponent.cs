/*
 * Footer that adds a skip mode. When the stop state exits with icon id 2 in view-reel index 4,
 * skip mode turns on and the footer shows a busy skip button. While skip mode is on, a stop press
 * only clears the mode and reel-stop events are ignored. The extra-icon component ends skip mode
 * through ResetSkipMode. IconData holds one icon's id, position and entity for the transform step.
 */
using Evtero.Actions;
using Evtero.Scene;
using static Plugin.Common.Slot.Events.FooterEvents;
using static Plugin.Common.Slot.Events.ReelsEvents;
using Plugin.Common.Slot.Footer;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using Slots.Common;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot91;

internal class Slot91FooterComponent : FooterWithGameStateMachine, IListener<StopAutoSpinPressed>
{
    private FooterWithSkip _footerWithSkip;

    /// <summary>
    /// Set by ToSkip, cleared by a stop press or ResetSkipMode; the auto-spin listener reads it.
    /// </summary>
    public bool IsSkipMode { get; private set; }

    public override void Initialize()
    {
        base.Initialize();
        if (_gameStateMachine is not null)
        {
            // Runs each time the stop state exits, receiving the current response.
            _gameStateMachine.Stop.ParamedExited += (current, previous) => { ToSkip(current); };
        }
    }

    public override void Handle(StopPressed message)
    {
        if (IsSkipMode)
        {
            IsSkipMode = false;
            return;
        }

        base.Handle(message);
    }

    private void ToSkip(SpinResponse response)
    {
        if (response.ViewReels[4].Contains(2))
        {
            IsSkipMode = true;
            _footerWithSkip.ToSkip();
            _footerWithSkip.ToBusySkip();
        }
    }

    public void ToIdleSkip()
    {
        if (IsSkipMode)
        {
            _footerWithSkip.ToIdleSkip();
        }
    }

    /// <summary>
    /// Turns skip mode off and switches the footer back to idle spin.
    /// </summary>
    public void ResetSkipMode()
    {
        IsSkipMode = false;
        _footerWithSkip.ResetSkip();
        _footerWithSkip.ToIdleSpin();
    }

    public override void Handle(Events.ReelsEvents.Stop message)
    {
        if (!IsSkipMode)
        {
            base.Handle(message);
        }
    }

    protected override SpinStopFooter CreateFooter(LoadContext context, SceneObject standardFooterScene)
    {
        // The created footer is also kept in _footerWithSkip, which the skip methods call.
        return _footerWithSkip = new FooterWithSkip(standardFooterScene, context.ResponseWrapper.AutoSpinEnabled,
            IsMaxBetMode, context.ResponseWrapper,
            context.EventAggregator);
    }

    public void Handle(StopAutoSpinPressed message)
    {
        _footer.ToBusySpin();
    }
}

internal class IconData
{
    public int Id;
    public int Reel;
    public int Line;
    public Evtero.Entities.Entity Entity;
}
