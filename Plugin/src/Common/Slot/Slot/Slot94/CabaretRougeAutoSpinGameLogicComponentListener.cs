/*
 * Handles spin and button logic for this slot's auto and regular spins, with awareness of respins.
 * The two Create methods register lazy animations on the game state machine. Leaving idle plays
 * the dancer action in parallel with the start spin plan, the stop transition goes through
 * anticipation checks, and returning to idle plays line wins. A respin flag, set and cleared by
 * respin Start and End messages, turns spins into skips, stops coin charging and suspends
 * UpdateCount. SetDancer must be called before a spin starts, because the lazy animations read the
 * dancer component when they run.
 */
using Evtero.Actions;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Slot.Slot57;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot94
{
    using static Plugin.Common.Slot.Events.FooterEvents;
    using Slots.Common;
    using Slots.Common.Analytics;

    internal class CabaretRougeAutoSpinGameLogicComponentListener : AutoSpinGameLogicComponentListener,
        IListener<CabaretRougeRespins.Start>, IListener<CabaretRougeRespins.End>
    {
        #region Private fields

        private bool _isRespins;
        private CabaretRougeOrdinaryDancersComponent _dancersComponent;
        #endregion

        #region Constructor

        public CabaretRougeAutoSpinGameLogicComponentListener(FooterComponent footerComponent) : base(footerComponent)
        {
        }
        #endregion

        #region Public members

        public void SetDancer(CabaretRougeOrdinaryDancersComponent dancersComponent)
        {
            _dancersComponent = dancersComponent;
        }
        #endregion

        #region Overriden members

        /// <summary>
        /// Auto spins use FreeSpinSoundModel for all three transitions and FreeSpinConfig for the
        /// line animation, while still using RegularSpinConfig for starting and stopping.
        /// </summary>
        protected override void CreateAutoSpinAnimation()
        {
            // The lambda is evaluated each time the transition runs, so DancerAction is read anew
            // for every spin.
            _gameStateMachine.IdleToMakeRequest.SetLazyAnimation(() =>
            {
                return new ParallelAction(new AbstractIntervalAction[]
                {
                    _dancersComponent.DancerAction,
                    _actionPlanBuilder.BuildStartSpinPlan(_reelsGame.GameConfig.RegularSpinConfig,
                    _reelsGame.GameEnvironment.FreeSpinSoundModel, _reelsGame.GameConfig.AnticipationConfig)
                });
            });

            _gameStateMachine.MakeRequestToStopRegularSpin.SetLazyAnimation(
                (SpinResponse r) => _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels,
                    _reelsGame.GameConfig.AnticipationConfig, _reelsGame.GameConfig.RegularSpinConfig,
                    _reelsGame.GameEnvironment.FreeSpinSoundModel));

            _gameStateMachine.RegularSpinToIdle.SetLazyAnimation((SpinResponse r) =>
                _actionPlanBuilder.BuildAutoSpinsLineAnimation(r.WinLines, r.ViewReels,
                    _reelsGame.GameConfig.FreeSpinConfig, _reelsGame.GameEnvironment.FreeSpinSoundModel));
        }

        /// <summary>
        /// Same wiring as the auto spin version, but with the regular sound model and config
        /// throughout and BuildRegularLineAnimation for wins.
        /// </summary>
        protected override void CreateRegularSpinAnimation()
        {
            _gameStateMachine.IdleToMakeRequest.SetLazyAnimation(() =>
            {
                return new ParallelAction(new AbstractIntervalAction[]
                {
                    _dancersComponent.DancerAction,
                    _actionPlanBuilder.BuildStartSpinPlan(_reelsGame.GameConfig.RegularSpinConfig,
                        _reelsGame.GameEnvironment.RegularSpinSoundModel, _reelsGame.GameConfig.AnticipationConfig)
                });
            });

            _gameStateMachine.MakeRequestToStopRegularSpin.SetLazyAnimation(
                (SpinResponse r) => _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels,
                    _reelsGame.GameConfig.AnticipationConfig, _reelsGame.GameConfig.RegularSpinConfig,
                    _reelsGame.GameEnvironment.RegularSpinSoundModel));

            _gameStateMachine.RegularSpinToIdle.SetLazyAnimation((SpinResponse r) =>
                _actionPlanBuilder.BuildRegularLineAnimation(r.WinLines, r.ViewReels,
                    _reelsGame.GameConfig.RegularSpinConfig, _reelsGame.GameEnvironment.RegularSpinSoundModel));
        }

        public override void Handle(MaxLinesPressed message)
        {
            // In the "Stop" state the press sends StopPressed, and when idle it starts a spin with
            // true. Otherwise, as during free spins, gift spins or respins, it spins with false,
            // and during respins it first asks the builder to skip its automatic spin.
            if (_gameStateMachine.GetActiveState().Id == "Stop")
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<StopPressed>();
            }
            else if (IsIdle)
            {
                OnSpin(true);
            }
            else
            {
                if (_isRespins)
                {
                    MachineEnvironment.EventAggregator.SendMessageAsync<CabaretRougeRespins.Skip>();
                }
                OnSpin(false);
            }
        }

        private bool IsIdle
        {
            // Idle here means that neither the FreeSpin nor the GiftSpin state is active and no
            // respin is running; any other state, including "Stop", counts as idle.
            get
            {
                var stateName = _gameStateMachine.GetActiveState().Id;
                return stateName != "FreeSpin" && stateName != "GiftSpin" && !_isRespins;
            }
        }

        protected override void DoSpin()
        {
            // Coins are checked and deducted only for an idle spin; during free spins, gift spins
            // or respins the spin goes ahead without charge. With a TotalFeatureValue of 50, an
            // idle spin removes 50 coins.
            if (IsIdle)
            {
                if (!IsBalanceEnough(false))
                {
                    // Without enough balance the method ends here, with no spin and no analytics.
                    return;
                }

                _gameSession.AddToCoinsFromSlot(-_gameFeatureManager.TotalFeatureValue);
            }

            if (_isRespins)
            {
                // During respins a spin also raises the skip flag, so the current win sequence
                // does not send its own SpinPressed.
                MachineEnvironment.EventAggregator.SendMessageAsync<CabaretRougeRespins.Skip>();
            }

            Analytics.Instance.Spin(_gameFeatureManager.LinesCount, _gameFeatureManager.FeatureValue,
                _gameFeatureManager.TotalFeatureValue);
            _reelsGame.DoSpin();
        }

        /// <summary>
        /// During respins the base count update is not run.
        /// </summary>
        protected override void UpdateCount()
        {
            if (!_isRespins)
            {
                base.UpdateCount();
            }
        }
        #endregion

        #region IListener implementation

        public void Handle(CabaretRougeRespins.Start message)
        {
            _isRespins = true;
        }

        public void Handle(CabaretRougeRespins.End message)
        {
            _isRespins = false;
        }
        #endregion
    }
}
