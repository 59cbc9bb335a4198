/*
 * Forwards UI events to the reels game. Opening the paytable or changing lines ends the game
 * logic's active state, and auto-spin start and stop requests go straight to the game. Load must
 * run before any Handle call, because every handler uses the game reference that Load stores.
 */
using System.Linq;
using Plugin.Common.Slot.Common;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Events;
using static Plugin.Common.Slot.Events.AutoSpinEvents;
using static Plugin.Common.Slot.Events.BetEvents;
using static Plugin.Common.Slot.Events.FooterEvents;
using Plugin.Common.Slot.Slot;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.SlotBehavior;
using Slots.Common;
using XLog;
using static Plugin.Common.Slot.Events.PaytableEvents;

namespace Plugin.Common.Slot
{
    public class GameLogicComponentListener : ListenerSlotComponent,
        IListener<PaytableIsOpened>,
        IListener<Start>,
        IListener<StopAutoSpinPressed>,
        IListener<LinesChanged>

    {
        protected BaseReelsGame _reelsGame;

        public override void Load(LoadContext context)
        {
            _reelsGame = context.ReelsGame;
        }

        /// <summary>
        /// Ending the active state here stops the reels game from continuing mid-state while the
        /// paytable covers it.
        /// </summary>
        public virtual void Handle(PaytableIsOpened message)
        {
            ReelsStates.EndActiveState(_reelsGame.GameLogic);
        }

        public virtual void Handle(Start message)
        {
            // The requested number of auto spins is passed through unchanged.
            _reelsGame.StartAutoSpin(message.Count);
        }

        public virtual void Handle(StopAutoSpinPressed message)
        {
            _reelsGame.StopAutoSpin();
        }

        public virtual void Handle(LinesChanged message)
        {
            ReelsStates.EndActiveState(_reelsGame.GameLogic);
        }

    }
}
