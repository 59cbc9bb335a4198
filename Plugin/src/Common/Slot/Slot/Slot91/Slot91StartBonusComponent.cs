/*
 * Recovers an interrupted bonus. It sends popup-opened, then starts the bonus and waits for it.
 * Popup-closed follows only if the slot is not in free spins afterward. Load must run first to set
 * the slot.
 */
using BrivaRix.Common.Utils;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine.BaseGame;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot91;

internal class Slot91StartBonusComponent : StateMachineStartBonusComponent
{
    private GraphicsSlotGame<BaseReelsGame> _currentSlot;

    public override void Load(LoadContext context)
    {
        base.Load(context);
        _currentSlot = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
    }

    protected override async void OnBonusRecovery()
    {
        MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsOpened>();
        await StartBonus(true);
        if (!_currentSlot.SlotStateListener.IsFreeSpins)
        {
            MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsClosed>();
        }
    }
}
