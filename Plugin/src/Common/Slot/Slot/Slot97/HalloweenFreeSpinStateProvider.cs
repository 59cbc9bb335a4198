/*
 * Turns the engine's free-spin Start, UpdateCount and End messages into BeginFreeSpin, FreeSpin
 * and EndFreeSpin events, passing whether the scatter state's current response has mode id 2. Load
 * has to run first, since the handlers read the game state machine it fetches.
 */
using System;
using Plugin.Common.Slot.Components;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenFreeSpinStateProvider : ListenerSlotComponent, IListener<Start>, IListener<End>, IListener<UpdateCount>
    {
        private GameStateMachine<SpinResponse> _gameStateMachine;

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event Action<bool> BeginFreeSpin = _ => { };
        public event Action<bool> FreeSpin = _ => { };
        public event Action EndFreeSpin = () => { };

        public override void Load(LoadContext context)
        {
            _gameStateMachine = context.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
        }
        
        public void Handle(Start message)
        {
            // Only a Start with zero current free spins counts as the beginning.
            if (message.CurrentFreeSpins == 0)
            {
                BeginFreeSpin(IsMagicOrb(_gameStateMachine.Scatter.CurrentResponse));
            }
        }

        public void Handle(UpdateCount message)
        {
            // When the stop state's response marks the next spin as a gift, the update is reported
            // as the end instead of a free spin.
            if (_gameStateMachine.Stop.CurrentResponse.IsNextSpinWillBeGift)
            {
                EndFreeSpin();
            }
            else
            {
                FreeSpin(IsMagicOrb(_gameStateMachine.Scatter.CurrentResponse));
            }
        }

        public void Handle(End message)
        {
            EndFreeSpin();
        }

        private bool IsMagicOrb(SpinResponse current)
        {
            return current.freeSpinModeId == 2;
        }
    }
}
