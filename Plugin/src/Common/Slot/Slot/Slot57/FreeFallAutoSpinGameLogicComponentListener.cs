/*
 * Adapts auto-spin handling for the free-fall game. A stop request takes the base path only when
 * the idle response has no win lines; otherwise a Resume message carrying the current auto-spin
 * counter is sent. After the base class builds its animations, a lazily built line animation is
 * attached to the regular-spin-to-respin transition. Auto-spin uses the free-spins variant and
 * regular spins use the regular variant.
 */
using Evtero;
using static Plugin.Common.Slot.Events.AutoSpinEvents;
using static Plugin.Common.Slot.Events.FooterEvents;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot.Slot57.Transitions;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot57
{
    internal class FreeFallAutoSpinGameLogicComponentListener : AutoSpinGameLogicComponentListener
    {
        public FreeFallAutoSpinGameLogicComponentListener(FooterComponent footerComponent)
            : base(footerComponent)
        {
        }

        public override void Handle(StopAutoSpinPressed message)
        {
            if (_gameStateMachine.Idle.CurrentResponse.WinLines.Count == 0)
            {
                base.Handle(message);
                return;
            }

            // With win lines present, the stop is not applied here, and auto-spin resumes with the
            // same counter value.
            MachineEnvironment.EventAggregator.SendMessageAsync(new Resume(_autoSpinCounter));
        }

        protected override void CreateAutoSpinAnimation()
        {
            base.CreateAutoSpinAnimation();
            // These direct casts throw if the state machine or the builder is not the free-fall
            // type. This listener therefore relies on FreeFallGameStateMachineComponent and
            // FreeFallActionPlanBuilderComponent having set them up.
            var gsm = (FreeFallGameStateMachine<SpinResponse>) _gameStateMachine;
            var actionPlanBuilder = (FreeFallActionPlanBuilder) _actionPlanBuilder;
            // The lambda runs with the response available when the transition fires. It reads win
            // lines and view reels from that response, and uses the regular-spin config and sound
            // model even in the free-spins variant.
            gsm.RegularSpinToRespin.SetLazyAnimation(r => actionPlanBuilder.BuildFreeSpinsLineAnimation(r.WinLines, r.ViewReels,
                _reelsGame.GameConfig.RegularSpinConfig, _reelsGame.GameEnvironment.RegularSpinSoundModel));
        }

        protected override void CreateRegularSpinAnimation()
        {
            base.CreateRegularSpinAnimation();
            var gsm = (FreeFallGameStateMachine<SpinResponse>) _gameStateMachine;
            var actionPlanBuilder = (FreeFallActionPlanBuilder) _actionPlanBuilder;
            // Sets the same transition as the auto-spin setup, but builds the animation with
            // BuildRegularLineAnimation.
            gsm.RegularSpinToRespin.SetLazyAnimation(r => actionPlanBuilder.BuildRegularLineAnimation(r.WinLines, r.ViewReels,
                _reelsGame.GameConfig.RegularSpinConfig, _reelsGame.GameEnvironment.RegularSpinSoundModel));
        }
    }
}
