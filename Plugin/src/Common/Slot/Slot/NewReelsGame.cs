/*
 * Attaches animation plans to the transitions of a spin state machine, and drives spins and stops
 * through that machine. CreateGame first pulls the state machine and the action plan builder out
 * of the environment, then hands over to the base; every plan below reads those two fields, so
 * they must be set first. Plans are registered with SetLazyAnimation, so each one is built from
 * the spin response only when its transition needs it. DoSpin passes straight to the state
 * machine, and DoStop ends any listed transition animation that is still running.
 */
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero;
using Evtero.Actions;
using Evtero.States;

namespace Plugin.Common.Slot.Slot
{
    internal partial class NewReelsGame : BaseReelsGame
    {
        /// <summary>
        /// Set by GetEnvironment during CreateGame and null before that, so the setup and stop
        /// methods need CreateGame to have run.
        /// </summary>
        protected GameStateMachine<SpinResponse> _gameStateMachine;

        protected BaseActionPlanBuilder _actionPlanBuilder;
        protected readonly IGameConfig _gameConfig;

        public NewReelsGame(IGameConfig gameConfig)
            : base(gameConfig, 0)
        {
            _gameConfig = gameConfig;
        }

        /// <summary>
        /// The fields are filled before base.CreateGame so they are ready for any setup that
        /// follows it.
        /// </summary>
        protected override void CreateGame(GameEnvironment environment)
        {
            GetEnvironment(environment);
            base.CreateGame(environment);
        }

        private void GetEnvironment(GameEnvironment environment)
        {
            _gameStateMachine = environment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _actionPlanBuilder = environment.GetActionPlanBuilder<BaseActionPlanBuilder>();
        }

        /// <summary>
        /// Ignores startGameResp; starting a game only builds it from the environment.
        /// </summary>
        public override void StartGame(GameEnvironment environment, StartGameResponse startGameResp)
        {
            CreateGame(environment);
        }

        /// <summary>
        /// Registers the transition animations for regular, auto, free and gift spins, in that
        /// order.
        /// </summary>
        protected override void CreateGameLogic()
        {
            CreateRegularSpinAnimation();
            CreateAutoSpinAnimation();
            CreateFreeSpinAnimation();
            CreateGiftFreeSpinAnimation();
        }

        private void CreateGiftFreeSpinAnimation()
        {
            // Entering gift spins plays the win lines with the free-spin config and sound, while
            // the later gift spin stops below use the gift config with the regular sound model.
            _gameStateMachine.StopToBeginGiftSpin.SetLazyAnimation(r => _actionPlanBuilder.BuildFreeSpinsLineAnimation(r.WinLines, r.ViewReels, _gameConfig.FreeSpinConfig, GameEnvironment.FreeSpinSoundModel));
            _gameStateMachine.MakeRequestToStopBeginGift.SetLazyAnimation(r => _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels, _gameConfig.AnticipationConfig, _gameConfig.GiftSpinConfig, GameEnvironment.FreeSpinSoundModel));

            // Each gift spin starts with the gift config's start plan, and its stop then checks
            // anticipations against the shown reels.
            _gameStateMachine.GiftSpinToMakeRequest.SetLazyAnimation(() => _actionPlanBuilder.BuildStartSpinPlan(_gameConfig.GiftSpinConfig, GameEnvironment.FreeSpinSoundModel, _gameConfig.AnticipationConfig));
            _gameStateMachine.MakeRequestToStopGift.SetLazyAnimation(r => _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels, _gameConfig.AnticipationConfig, _gameConfig.GiftSpinConfig, GameEnvironment.FreeSpinSoundModel));
            _gameStateMachine.StopToGiftSpin.SetLazyAnimation(r => _actionPlanBuilder.BuildFreeSpinsLineAnimation(r.WinLines, r.ViewReels, _gameConfig.GiftSpinConfig, GameEnvironment.RegularSpinSoundModel));
            _gameStateMachine.StopToEndGiftFreeSpin.SetLazyAnimation(r => _actionPlanBuilder.BuildFreeSpinsLineAnimation(r.WinLines, r.ViewReels, _gameConfig.GiftSpinConfig, GameEnvironment.RegularSpinSoundModel));

            // Whenever gift spin recovery is entered, the state machine is resumed; both responses
            // passed to the handler are ignored.
            _gameStateMachine.GiftSpinRecovery.ParamedEntered += ResetStateMachine;
        }

        /// <summary>
        /// Overrides with an empty body, so this class attaches no auto-spin animations.
        /// </summary>
        protected override void CreateAutoSpinAnimation()
        {
        }

        protected override void  CreateRegularSpinAnimation()
        {
            // For a regular spin, the start plan plays on leaving idle, anticipation checks run
            // when the response arrives, and the win lines play on returning to idle.
            _gameStateMachine.IdleToMakeRequest.SetLazyAnimation(() => _actionPlanBuilder.BuildStartSpinPlan(_gameConfig.RegularSpinConfig, GameEnvironment.RegularSpinSoundModel, _gameConfig.AnticipationConfig));
            _gameStateMachine.MakeRequestToStopRegularSpin.SetLazyAnimation(r => _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels, _gameConfig.AnticipationConfig, _gameConfig.RegularSpinConfig, GameEnvironment.RegularSpinSoundModel));
            _gameStateMachine.RegularSpinToIdle.SetLazyAnimation(r => _actionPlanBuilder.BuildRegularLineAnimation(r.WinLines, r.ViewReels, _gameConfig.RegularSpinConfig, GameEnvironment.RegularSpinSoundModel));

            _gameStateMachine.MakeRequestToStopBonus.SetLazyAnimation(r => _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels, _gameConfig.AnticipationConfig, _gameConfig.RegularSpinConfig, GameEnvironment.RegularSpinSoundModel));
            // Bonus spins reuse the regular config and sound, and the bonus line animation also
            // receives the anticipation settings.
            _gameStateMachine.StopToBonus.SetLazyAnimation(r => _actionPlanBuilder.BuildBonusLineAnimation(r.WinLines, r.ViewReels, _gameConfig.RegularSpinConfig, _gameConfig.AnticipationConfig, GameEnvironment.RegularSpinSoundModel));

            // Shared by the two lambdas: each entry into MakeRequest stores a fresh wait-for-stop
            // action on the reel engine, and an immediate stop returns that same action, so it
            // waits on the stop begun by this request; before the first MakeRequest entry the
            // lambda yields null.
            AbstractIntervalAction waitForStopAction = null;
            _gameStateMachine.MakeRequest.EnterAction = new FuncAction(() => waitForStopAction = ActionPlans.Spin.WaitForSlotStop(GameEnvironment.ReelEngine), true);
            _gameStateMachine.ImmediatelyStopToStop.SetLazyAnimation(()=>waitForStopAction);
        }


        private void ResetStateMachine(SpinResponse current, SpinResponse previous)
        {
            _gameStateMachine.Resume();
        }

        public override void DoSpin()
        {
            _gameStateMachine.DoSpin();
        }

        /// <summary>
        /// Forces a quick stop by ending every listed transition animation that exists and has not
        /// finished; transitions not yet reached are skipped by the checks.
        /// </summary>
        public override void DoStop()
        {
            if (_gameStateMachine.MakeRequestToStopRegularSpin != null && !_gameStateMachine.MakeRequestToStopRegularSpin.Animation.IsDone)
            {
                _gameStateMachine.MakeRequestToStopRegularSpin.Animation.End();
            }

            if (_gameStateMachine.MakeRequestToStopFreeSpin != null && !_gameStateMachine.MakeRequestToStopFreeSpin.Animation.IsDone)
            {
                _gameStateMachine.MakeRequestToStopFreeSpin.Animation.End();
            }

            if (_gameStateMachine.MakeRequestToStopScatter != null && !_gameStateMachine.MakeRequestToStopScatter.Animation.IsDone)
            {
                _gameStateMachine.MakeRequestToStopScatter.Animation.End();
            }

            if (_gameStateMachine.RegularSpinToIdle != null && !_gameStateMachine.RegularSpinToIdle.Animation.IsDone)
            {
                _gameStateMachine.RegularSpinToIdle.Animation.End();
            }

            if (_gameStateMachine.StopToEndFreeSpin != null && !_gameStateMachine.StopToEndFreeSpin.Animation.IsDone)
            {
                _gameStateMachine.StopToEndFreeSpin.Animation.End();
            }

            if (_gameStateMachine.StopToEndGiftFreeSpin != null && !_gameStateMachine.StopToEndGiftFreeSpin.Animation.IsDone)
            {
                _gameStateMachine.StopToEndGiftFreeSpin.Animation.End();
            }

            if (_gameStateMachine.StopToFreeSpin.Animation != null && !_gameStateMachine.StopToFreeSpin.Animation.IsDone)
            {
                _gameStateMachine.StopToFreeSpin.Animation.End();
            }
        }



        /// <summary>
        /// Free-spin plan helpers: start and stop plans use the free-spin config and sound, and the
        /// scatter animations pair the free-spin config with the regular sound model.
        /// </summary>
        private AbstractIntervalAction BuildFreeSpinStartPlan()
        {
            return _actionPlanBuilder.BuildStartSpinPlan(_gameConfig.FreeSpinConfig, GameEnvironment.FreeSpinSoundModel, _gameConfig.AnticipationConfig);
        }

        private AbstractIntervalAction BuildFreeSpinStopPlan(SpinResponse r)
        {
            return _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels, _gameConfig.AnticipationConfig, _gameConfig.FreeSpinConfig, GameEnvironment.FreeSpinSoundModel);
        }

        private AbstractIntervalAction BuildFreeSpinScatterStopPlan(SpinResponse r)
        {
            return _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels, _gameConfig.AnticipationConfig, _gameConfig.FreeSpinConfig, GameEnvironment.FreeSpinSoundModel);
        }

        private AbstractIntervalAction BuildFreeSpinScatterAnimation(SpinResponse r)
        {
            return _actionPlanBuilder.BuildScatterLineAnimation(r.WinLines, r.ViewReels, _gameConfig.FreeSpinConfig, _gameConfig.AnticipationConfig, GameEnvironment.RegularSpinSoundModel);
        }

        /// <summary>
        /// The line animation and the end-of-free-spins animation build the same plan from the same
        /// arguments.
        /// </summary>
        private AbstractIntervalAction BuildFreeSpinLineAnimation(SpinResponse r)
        {
            return _actionPlanBuilder.BuildFreeSpinsLineAnimation(r.WinLines, r.ViewReels, _gameConfig.FreeSpinConfig, GameEnvironment.FreeSpinSoundModel);
        }

        private AbstractIntervalAction BuildEndFreeSpinLineAnimation(SpinResponse r)
        {
            return _actionPlanBuilder.BuildFreeSpinsLineAnimation(r.WinLines, r.ViewReels, _gameConfig.FreeSpinConfig, GameEnvironment.FreeSpinSoundModel);
        }

        private AbstractIntervalAction BuildFreeSpinToScatterAnimation(SpinResponse r)
        {
            return _actionPlanBuilder.BuildScatterLineAnimation(r.WinLines, r.ViewReels, _gameConfig.FreeSpinConfig, _gameConfig.AnticipationConfig, GameEnvironment.RegularSpinSoundModel);
        }

        private AbstractIntervalAction BuildFreeSpinAnticipationPlan(SpinResponse r)
        {
            return _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels, _gameConfig.AnticipationConfig, _gameConfig.FreeSpinConfig, GameEnvironment.FreeSpinSoundModel);
        }

        private AbstractIntervalAction BuildScatterToFreeSpinAnimation(SpinResponse r)
        {
            return _actionPlanBuilder.BuildScatterLineAnimation(r.WinLines, r.ViewReels, _gameConfig.FreeSpinConfig, _gameConfig.AnticipationConfig, GameEnvironment.RegularSpinSoundModel);
        }
    }
}
