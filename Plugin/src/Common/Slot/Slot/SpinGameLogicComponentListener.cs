/*
 * Turns spin, stop and max-lines messages and the game's auto-spin event into spin or stop calls
 * on the reels game after bet and balance checks. Initialize fetches the bet manager, state
 * machine, action plan builder and session, Load takes the response wrapper, Subscribe hooks
 * auto-spin and Unload unhooks it. A spin goes through OnSpin, which can first raise lines and bet
 * to the maximum, then DoSpin, which charges the total bet outside free, gift and re-spin states,
 * logs analytics and starts the reels. When coins run short or the bet fails validation, an
 * out-of-coins popup is raised and the spin is dropped.
 */
using static Plugin.Common.Slot.Events.AutoSpinEvents;
using static Plugin.Common.Slot.Events.BetEvents;
using static Plugin.Common.Slot.Events.FooterEvents;
using static Plugin.Common.Slot.Events.SlotEvents;
using Plugin.Common.Slot.Footer;
using Plugin.VideoSlot;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Analytics;
using System;

namespace Plugin.Common.Slot.Slot
{
    class SpinGameLogicComponentListener : GameLogicComponentListener,
        IListener<SpinPressed>,
        IListener<StopPressed>,
        IListener<MaxLinesPressed>
    {
        protected GameFeatureManager _gameFeatureManager = null;
        private FooterComponent _footerComponent;
        protected GameStateMachine<SpinResponse> _gameStateMachine;
        protected GameSession _gameSession;
        private ResponseWrapper _responseWrapper;
        protected BaseActionPlanBuilder _actionPlanBuilder;
        /// <summary>
        /// Cleared by the bet action of the out-of-coins popup. While it is false, the next
        /// max-lines spin keeps the repaired bet instead of raising lines and bet again, and OnSpin
        /// then sets it back to true.
        /// </summary>
        private bool _setMaxLines = true;


        public SpinGameLogicComponentListener(FooterComponent footerComponent) : base()
        {
            _footerComponent = footerComponent;
        }

        public override void Initialize()
        {
            base.Initialize();
            _gameFeatureManager = MachineEnvironment.BetManager;
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _actionPlanBuilder = _reelsGame.GameEnvironment.GetActionPlanBuilder<BaseActionPlanBuilder>();
            _gameSession = MachineEnvironment.GameSession;
        }


        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            // Pairs with the removal in Unload, so the listener stops spinning once it is
            // unloaded.
            _reelsGame.AutoSpin += this.OnAutoSpin;
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);
            if (_reelsGame != null)
                _reelsGame.AutoSpin -= this.OnAutoSpin;
        }

        public virtual void Handle(SpinPressed message)
        {
            // A message that another listener has already marked handled does not start a spin.
            if (message.Handled)
                return;
            OnSpin();
        }

        public virtual void Handle(StopPressed message)
        {
            _reelsGame.DoStop();
        }

        /// <summary>
        /// The auto-spin count is ignored, so every auto-spin tick passes through the same checks
        /// as a manual spin.
        /// </summary>
        private void OnAutoSpin(long count)
        {
            OnSpin();
        }

        protected void OnSpin(bool maxLines = false)
        {
            // The max-lines path validates and raises the bet through IsBalanceEnough(true), then
            // announces bet and lines synchronously. Otherwise a BetChanged is sent only when the
            // response wrapper asks for a bet update.
            if (maxLines && _setMaxLines)
            {
                if (!IsBalanceEnough(true)) return;

                MachineEnvironment.EventAggregator.SendMessage(new BetChanged(_gameFeatureManager.FeatureValue, _gameFeatureManager.TotalFeatureValue));

                MachineEnvironment.EventAggregator.SendMessage(new LinesChanged(_gameFeatureManager.LinesCount, _gameFeatureManager.TotalFeatureValue)
                {
                    Draw = false
                });
                // If the footer refuses the spin, the method returns before _setMaxLines is reset
                // and before anything is charged.
                if (_footerComponent.CanSpin == false)
                    return;
            }
            else if (_responseWrapper.IsNeedUpdateBets)
            {
                MachineEnvironment.EventAggregator.SendMessageAsync(new BetChanged(_gameFeatureManager.FeatureValue, _gameFeatureManager.TotalFeatureValue));
            }
            _setMaxLines = true;

            DoSpin();
        }

        protected virtual void DoSpin()
        {
            // Free spins, gifts, the start of free spins and re-spins cost nothing. Only these
            // states skip the balance check and the debit, while analytics and the spin itself
            // still run.
            if (_responseWrapper.CurrentSpinsState != SpinsState.FreeSpins
                && _responseWrapper.CurrentSpinsState != SpinsState.Gifts
                && _responseWrapper.CurrentSpinsState != SpinsState.StartFreeSpins
                && _responseWrapper.CurrentSpinsState != SpinsState.ReSpins)
            {
                if (!IsBalanceEnough()) return;

                // The total bet is added as a negative amount, so a total of 500 lowers the coins
                // by 500 before the reels start.
                _gameSession.AddToCoinsFromSlot(-_gameFeatureManager.TotalFeatureValue);
            }

            Analytics.Instance.Spin(_gameFeatureManager.LinesCount, _gameFeatureManager.FeatureValue, _gameFeatureManager.TotalFeatureValue);

            _reelsGame.DoSpin();
        }

        public virtual void Handle(MaxLinesPressed message)
        {
            // Works as one button. It stops the reels while they are stopping, spins at the
            // current bet in free-spin or end-of-re-spin states, and otherwise spins with max
            // lines. Without GameLogic, the same choice is made from the game state machine's
            // states.
            if (_reelsGame.GameLogic != null)
            {
                if (ReelsStates.ActiveStateIs(_reelsGame.GameLogic, ReelsStates.Stopping))
                {
                    // This stop request is sent synchronously, unlike the asynchronous one in the
                    // state machine branch below.
                    MachineEnvironment.EventAggregator.SendMessage<StopPressed>();
                }
                else
                {
                    if (ReelsStates.ActiveStateIs(_reelsGame.GameLogic, ReelsStates.FreeSpin) ||
                        ReelsStates.ActiveStateIs(_reelsGame.GameLogic, ReelsStates.EndReSpin))
                    {
                        OnSpin();
                    }
                    else
                    {
                        OnSpin(true);
                    }
                }
            }
            else
            {
                if (_gameStateMachine.ActiveStateIs("Stop"))
                    MachineEnvironment.EventAggregator.SendMessageAsync<StopPressed>();
                else if (_gameStateMachine.ActiveStateIs(ReelsStates.FreeSpin) || _gameStateMachine.ActiveStateIs("GiftSpin"))
                {
                    OnSpin();
                }
                else
                {
                    OnSpin(true);
                }
            }
        }

        protected virtual bool IsBalanceEnough(bool isMaxBet = false)
        {
            long coins = _gameSession.CurrentCoins;
            // Below the minimum bet, the popup is raised with no bet action, so no bet repair is
            // offered.
            if (coins < _gameFeatureManager.MinFeature)
            {
                RaiseOutOfCoins();
                return false;
            }

            if (isMaxBet)
            {
                // Lines are set to the maximum and announced even when the validation below then
                // fails.
                _gameFeatureManager.SetMaxLines();

                MachineEnvironment.EventAggregator.SendMessageAsync(new LinesChanged(_gameFeatureManager.LinesCount, _gameFeatureManager.TotalFeatureValue, true)
                {
                    Draw = false
                });

                if (_footerComponent.IsMaxBetMode)
                {
                    _gameFeatureManager.MaxBet();

                    MachineEnvironment.EventAggregator.SendMessageAsync(new BetChanged(_gameFeatureManager.FeatureValue, _gameFeatureManager.TotalFeatureValue, true));

                    return IsValidBets();
                }
            }

            return IsValidBets();
        }

        private bool IsValidBets()
        {
            // When ValidateBet fails, the popup gets an action that repairs the bet through
            // FixFeature, announces the new bet and lines, and clears _setMaxLines.
            if (!_gameFeatureManager.ValidateBet())
            {
                Action betAction = () =>
                {
                    _gameFeatureManager.FixFeature();
                    MachineEnvironment.EventAggregator.SendMessageAsync(new BetChanged(_gameFeatureManager.FeatureValue, _gameFeatureManager.TotalFeatureValue));
                    MachineEnvironment.EventAggregator.SendMessageAsync(new LinesChanged(_gameFeatureManager.LinesCount, _gameFeatureManager.TotalFeatureValue)
                    {
                        Draw = false
                    });
                    _setMaxLines = false;
                };
                RaiseOutOfCoins(betAction);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Not awaited by callers, who return false at once. It marks a popup as open, sends the
        /// out-of-coins popup with an awaiter holding one reference, and only after that awaiter
        /// completes sends popup-closed, OutOfCoins and End(0).
        /// </summary>
        protected async void RaiseOutOfCoins(Action betAction = null)
        {
            MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();
            var awaiter = new ReelsEngine.Awaiter();
            awaiter.AddRef();

            MachineEnvironment.EventAggregator.SendMessage(new OutOfCoinsPopup(awaiter, betAction));
            await awaiter;
            MachineEnvironment.EventAggregator.SendMessage<PopupIsClosed>();
            MachineEnvironment.EventAggregator.SendMessageAsync<OutOfCoins>();
            MachineEnvironment.EventAggregator.SendMessageAsync(new End(0));
        }

    }
}
