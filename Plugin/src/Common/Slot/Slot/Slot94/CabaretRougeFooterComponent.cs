/*
 * Footer that tracks respin mode from the Start and End messages and changes skip and auto-spin
 * handling while respins run. Initialize hooks the regular-spin exit, and Unsubscribe removes that
 * hook.
 */
using Evtero;
using Evtero.Scene;
using Evtero.States;
using Evtero.Events;
using Plugin.Common.Slot.Footer;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Plugin.Common.Slot.Events;

namespace Plugin.Common.Slot.Slot.Slot94
{
    class CabaretRougeFooterComponent : FooterWithGameStateMachine,
                                        IListener<CabaretRougeRespins.Start>, IListener<CabaretRougeRespins.End>,
                                        IListener<FooterEvents.StopAutoSpinPressed>
    {
        public CabaretRougeFooterComponent()
        {
            // Set before CreateFooter runs, which passes it on to the footer.
            IsMaxBetMode = true;
        }

        protected override SpinStopFooter CreateFooter(LoadContext context, SceneObject standardFooterScene)
        {
            return new CabaretFooter(standardFooterScene, context.ResponseWrapper.AutoSpinEnabled, IsMaxBetMode, 
                MachineEnvironment.EventAggregator);
        }

        public override void Initialize()
        {
            base.Initialize();
            _gameStateMachine.RegularSpin.ParamedExited += ToSkip;
        }

        /// <summary>
        /// After a regular spin, a respin with at least one win line triggers a skip unless auto
        /// spins are on; null win lines count as none.
        /// </summary>
        private void ToSkip(SpinResponse response, SpinResponse previous)
        {
            if (_footer.IsReSpins && response.WinLines != null && response.WinLines.Count > 0 && !_footer.IsAutoSpins)
            {
                _footer.ToSkip();
            }
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            if (_gameStateMachine != null)
            {
                _gameStateMachine.RegularSpin.ParamedExited -= ToSkip;
            }
        }


        public void Handle(CabaretRougeRespins.Start message)
        {
            _footer.SetReSpinMode(true);
        }

        public void Handle(CabaretRougeRespins.End message)
        {
            _footer.SetReSpinMode(false);
        }

        /// <summary>
        /// During respins, a running regular-spin-to-idle animation is ended at once, then
        /// auto-spin mode is turned off. Outside respins, the press is ignored here.
        /// </summary>
        public void Handle(FooterEvents.StopAutoSpinPressed message)
        {
            if (_footer.IsReSpins)
            {
                if (_gameStateMachine.RegularSpinToIdle.Animation != null &&
                    !_gameStateMachine.RegularSpinToIdle.Animation.IsDone)
                {
                    _gameStateMachine.RegularSpinToIdle.Animation.End();
                }
                _footer.SetAutoSpinMode(false);
            }
        }
    }
}
