/*
 * Runs a series of automatic spins on top of the regular game state machine. A Start message
 * stores the spin count and switches the transition animations to the free-spin sound and line
 * variants. It then triggers the first spin and hooks Idle.ParamedEntered so that every return to
 * idle either spins again or ends the series. The counter is decremented at each idle, and 1 means
 * the current spin is the last. On finishing, the auto-spin flag is cleared, regular animations
 * are restored, the idle hook is removed and End(0) is sent. Paytable and line-change messages are
 * deliberately ignored.
 */
using Evtero.Actions;
using Plugin.Common.Slot.Common.Infra;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Events;
using static Plugin.Common.Slot.Events.AutoSpinEvents;
using static Plugin.Common.Slot.Events.BetEvents;
using static Plugin.Common.Slot.Events.FooterEvents;
using static Plugin.Common.Slot.Events.PaytableEvents;
using Plugin.Common.Slot.Footer;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot57
{
    internal class AutoSpinGameLogicComponentListener : GameStateMachineLogicComponentListener, IListener<Resume>
    {
        /// <summary>
        /// Remaining spins in the series. The value 1 marks the current spin as the last one, and
        /// the handlers below compare against it.
        /// </summary>
        protected long _autoSpinCounter;
        private SlotStateProvider _slotState;
        /// <summary>
        /// A one-shot marker set by Start. The next IsBalanceEnough call clears it, whatever the
        /// result of that check.
        /// </summary>
        private bool _isStartAutoSpins;

        public AutoSpinGameLogicComponentListener(FooterComponent footerComponent)
            : base(footerComponent)
        {
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);

            _slotState = context.SlotState;
        }

        public override void Handle(PaytableIsOpened message)
        {
        }

        public override void Handle(LinesChanged message)
        {
        }

        public override void Handle(Start message)
        {
            // Set before the first spin so that IsBalanceEnough can mark the slot state as
            // auto-spinning.
            _isStartAutoSpins = true;
            CreateAutoSpinAnimation();
            _autoSpinCounter = message.Count;
            OnSpin(false);
            _gameStateMachine.Idle.ParamedEntered += AutoSpin;
            // This ends the series when a regular spin starts with one spin left. Trace for Count
            // 3: the first spin runs; at idle 3 > 1 spins again and the count drops to 2; at idle
            // 2 > 1 spins and it drops to 1; when that spin enters RegularSpin the counter is 1,
            // so it is zeroed and End is sent.
            _gameStateMachine.RegularSpin.Entered += () =>
                {
                    if (_autoSpinCounter == 1)
                    {
                        _autoSpinCounter = 0;
                        _slotState.IsAutospins = false;
                        AutoSpinFinished();
                        MachineEnvironment.EventAggregator.SendMessageAsync(new End(0));
                    }
                };
        }

        public virtual void Handle(Resume message)
        {
            // Resume only restores the count and spins. The idle hook and the animation setup stay
            // as they already are.
            _autoSpinCounter = message.Count;
            OnSpin(false);
        }

        protected virtual void UpdateCount()
        {
            _autoSpinCounter--;
            // CountUpdate carries the count after the decrement, so listeners see the spins still
            // remaining.
            MachineEnvironment.EventAggregator.SendMessageAsync(new CountUpdate(_autoSpinCounter));
        }

        private void AutoSpin(SpinResponse current, SpinResponse previous)
        {
            // The series continues only while more than one spin remains. At 1 or less it is
            // finished instead.
            if (_autoSpinCounter > 1)
            {
                OnSpin(false);
            }
            else
            {
                _slotState.IsAutospins = false;
                AutoSpinFinished();
                MachineEnvironment.EventAggregator.SendMessageAsync(new End(0));
            }

            // This runs in both branches, so the finishing call also decrements the counter, for
            // example from 1 to 0.
            UpdateCount();
        }

        protected override bool IsBalanceEnough(bool isMaxBet = false)
        {
            var result = base.IsBalanceEnough(isMaxBet);

            // Only the first balance check after Start turns IsAutospins on. Later checks leave it
            // as it is, because the flag has been cleared by then.
            if (result && _isStartAutoSpins)
            {
                _slotState.IsAutospins = true;
            }

            _isStartAutoSpins = false;

            return result;
        }

        public override void Handle(StopAutoSpinPressed message)
        {
            // Forcing the counter to 1 lets the current spin complete. The next RegularSpin entry
            // or idle handler then ends the series.
            _autoSpinCounter = 1;
        }

        protected void AutoSpinFinished()
        {
            _reelsGame.GameEnvironment.LineRenderObject.DrawableLines.Clear();
            CreateRegularSpinAnimation();
            _gameStateMachine.Idle.ParamedEntered -= AutoSpin;
            _gameStateMachine.Idle.Entered -= UpdateCount;
        }

        /// <summary>
        /// The lambdas run lazily when each transition fires, so they read the response current at
        /// that moment. The auto-spin set uses the free-spin sound model and the auto-spin line
        /// animation with FreeSpinConfig.
        /// </summary>
        protected virtual void CreateAutoSpinAnimation()
        {
            _gameStateMachine.IdleToMakeRequest.SetLazyAnimation(
                () => _actionPlanBuilder.BuildStartSpinPlan(_reelsGame.GameConfig.RegularSpinConfig, _reelsGame.GameEnvironment.FreeSpinSoundModel, _reelsGame.GameConfig.AnticipationConfig));
            _gameStateMachine.MakeRequestToStopRegularSpin.SetLazyAnimation(
                r => _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels, _reelsGame.GameConfig.AnticipationConfig, _reelsGame.GameConfig.RegularSpinConfig, _reelsGame.GameEnvironment.FreeSpinSoundModel));
            _gameStateMachine.RegularSpinToIdle.SetLazyAnimation(
                r => _actionPlanBuilder.BuildAutoSpinsLineAnimation(r.WinLines, r.ViewReels, _reelsGame.GameConfig.FreeSpinConfig, _reelsGame.GameEnvironment.FreeSpinSoundModel));
        }

        /// <summary>
        /// Restores the regular-spin transitions, using the regular sound model and regular line
        /// animation. AutoSpinFinished calls this.
        /// </summary>
        protected virtual void CreateRegularSpinAnimation()
        {
            _gameStateMachine.IdleToMakeRequest.SetLazyAnimation(
                () => _actionPlanBuilder.BuildStartSpinPlan(_reelsGame.GameConfig.RegularSpinConfig, _reelsGame.GameEnvironment.RegularSpinSoundModel, _reelsGame.GameConfig.AnticipationConfig));
            _gameStateMachine.MakeRequestToStopRegularSpin.SetLazyAnimation(
                r => _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels, _reelsGame.GameConfig.AnticipationConfig, _reelsGame.GameConfig.RegularSpinConfig, _reelsGame.GameEnvironment.RegularSpinSoundModel));
            _gameStateMachine.RegularSpinToIdle.SetLazyAnimation(
                r => _actionPlanBuilder.BuildRegularLineAnimation(r.WinLines, r.ViewReels, _reelsGame.GameConfig.RegularSpinConfig, _reelsGame.GameEnvironment.RegularSpinSoundModel));
        }
    }
}
