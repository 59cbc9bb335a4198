/*
 * Animates the footer's total-win label up to the free-spins total when the runner reaches this
 * component during regular free spins with a winning stop response. The total comes from each
 * response that enters the MakeRequest state. The footer's free-spins texts are shown and hidden
 * as general free spins start and stop, and a Win message with the total is sent before free spins
 * end. Pressing spin, or max lines with spin, ends a running digit animation. Load must precede
 * Initialize, which reads the game, slot state and reels game that Load stores.
 */
using System;

using Evtero;
using Evtero.Actions;
using Evtero.Scene;

using Plugin.Common.Slot.Common.Infra;
using Plugin.Common.Slot.Components;
using static Plugin.Common.Slot.Events.FooterEvents;
using static Plugin.Common.Slot.Events.SlotEvents;
using Plugin.Common.Slot.Factory.Components;
using Plugin.Common.Slot.Footer;

using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;

using Slots.Common;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot
{
    internal class TotalWinAnimationComponent : SlotComponent, IRunnerComponent,
        IListener<SpinPressed>, IListener<MaxLinesPressed>
    {
        private Game _game;
        /// <summary>
        /// Duration passed to the label's digit animation action.
        /// </summary>
        private const int DIGITS_ANIMATE_DURATION = 1000;
        private SlotStateProvider _slotState;
        private ActionActivator _actionActivator;
        /// <summary>
        /// Latest free-spins total, kept between requests and used as the target of the digit
        /// animation.
        /// </summary>
        private long _freeSpinsAmount;
        private BaseReelsGame _reelsGame;
        private GameStateMachine<SpinResponse> _gameStateMachine;

        public FooterWithTotalWinWithoutLines Footer { get; set; }

        public override void Initialize()
        {
            base.Initialize();

            _actionActivator = new ActionActivator(_game);

            _slotState.StartGeneralFreeSpins += OnStartGeneralFreeSpins;
            _slotState.StopGeneralFreeSpins += OnStopGeneralFreeSpins;
            _slotState.BeforeStopFreeSpins += SlotStateOnBeforeStopFreeSpins;

            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _gameStateMachine.MakeRequest.ParamedEntered += MakeRequestOnParamedEntered;
        }

        private void SlotStateOnBeforeStopFreeSpins(SpinResponse spinResponse)
        {
            long winAmount = spinResponse.FreeSpinsAmount;
            // The same amount is passed as both Win arguments.
            MachineEnvironment.EventAggregator.SendMessageAsync(new Win(winAmount, winAmount), null);
        }

        private void MakeRequestOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            // A null response leaves the previous total in place.
            if (current != null)
            {
                _freeSpinsAmount = current.FreeSpinsAmount;
            }
        }

        private void OnStopGeneralFreeSpins(SpinResponse spinResponse)
        {
            if (Footer != null)
            {
                Footer.SetActiveFreeSpinsTexts(false);
            }
        }

        private void OnStartGeneralFreeSpins(SpinResponse spinResponse)
        {
            if (spinResponse != null && Footer != null)
            {
                // The label starts from the response's total when free spins begin.
                Footer.TotalWinText.Text = spinResponse.FreeSpinsAmount.ToCommaSeparatedString();
                Footer.SetActiveFreeSpinsTexts(true);
            }
        }

        #region IComponent impl

        public override void Load(LoadContext context)
        {
            base.Load(context);

            _game = context.Game;
            _slotState = context.SlotState;
            _reelsGame = context.ReelsGame;
        }

        public override void Unload(LoadContext context)
        {
            // Stops any running animation before the references are dropped.
            _actionActivator?.Stop();
            _game = null;
            _reelsGame = null;

            base.Unload(context);
        }

        #endregion

        #region IListener impl

        public void Handle(SpinPressed message)
        {
            StopActivator();
        }

        public void Handle(MaxLinesPressed message)
        {
            // Only a max-lines press that also spins interrupts the animation.
            if (message.IsSpinPressed)
            {
                StopActivator();
            }
        }

        #endregion

        private void StopActivator()
        {
            // Only a started activator is ended.
            if (_actionActivator != null && _actionActivator.Started)
            {
                _actionActivator.End();
            }
        }

        public void StartDigitAnimation()
        {
            if (Footer == null)
            {
                return;
            }

            AbstractAction action = Footer.TotalWinText.GetAnimateTextLabelDigitAction(_freeSpinsAmount, DIGITS_ANIMATE_DURATION);
            // A null action means no animation runs and the label is left unchanged.
            if (action == null)
            {
                return;
            }

            _actionActivator.Action = action;

            // The completion handler fires once. It writes the exact final total to the label and
            // the footer, with 0 as SetWin's second argument.
            Utils.SubscribeFireOnceEvent(a => action.Done += a, a => action.Done -= a,
                () =>
                    {
                        Footer.TotalWinText.Text = _freeSpinsAmount.ToCommaSeparatedString();
                        Footer.SetWin(_freeSpinsAmount, 0);
                    });

            _actionActivator.Start();
        }

        public void Run(Awaiter<bool> awaiter)
        {
            // The win check uses the Stop state's current response, while the animated value is
            // the total captured at the last request. Non-regular free spins skip the animation.
            if (_slotState.IsRegularFreespins)
            {
                var response = _gameStateMachine.Stop.CurrentResponse;
                if (response != null && response.WinAmount > 0)
                {
                    StartDigitAnimation();
                }
            }
        }
    }
}
