/*
 * Binds a FreeFall slot game's state-machine transitions to animation plans that are built on
 * demand. CreateGame fetches the FreeFallGameStateMachine and FreeFallActionPlanBuilder from the
 * environment. CreateGameLogic then attaches a lazy animation to each transition of the regular,
 * respin and gift-spin flows. Each plan is built from the spin response the transition carries,
 * plus configs and sound models read from the game config and environment. DoSkip ends transition
 * animations that are still running, DoSpin forwards to the state machine, and entering gift-spin
 * recovery resumes the machine.
 */
using Evtero.Actions;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using Evtero;

namespace Plugin.Common.Slot.Slot.Slot57
{
	internal class FreeFallReelsGame : BaseReelsGame
    {
        /// <summary>
        /// Set in CreateGame. Every Create*Animation method and DoSkip dereference it, so they must
        /// run after CreateGame.
        /// </summary>
        private FreeFallGameStateMachine<SpinResponse> _gameStateMachine;
        private FreeFallActionPlanBuilder _actionPlanBuilder;
        /// <summary>
        /// Kept as a field so the animation lambdas can read the regular, free, gift and
        /// anticipation configs at the moment each plan is built.
        /// </summary>
        private readonly IGameConfig _gameConfig;
        public FreeFallReelsGame(IGameConfig gameConfig)
            : base(gameConfig)
        {
            _gameConfig = gameConfig;
        }

        protected override void CreateGame(GameEnvironment environment)
        {
            // Both fields are assigned before base.CreateGame is called, so any setup that base
            // call triggers finds them set.
            _gameStateMachine = environment.GetGameStateMachine<FreeFallGameStateMachine<SpinResponse>>();
            _actionPlanBuilder = environment.GetActionPlanBuilder<FreeFallActionPlanBuilder>();

            base.CreateGame(environment);
        }

        public override void StartGame(GameEnvironment environment, StartGameResponse startGameResp)
        {
            CreateGame(environment);
        }

        protected override void CreateGameLogic()
        {
			CreateRegularSpinAnimation();
			CreateAutoSpinAnimation();

            CreateFreeSpinAnimation();
			CreateReSpinAnimation();
			CreateGiftFreeSpinAnimation();
        }

		/// <summary>
		/// In the gift-spin flow, the two begin-gift transitions use FreeSpinConfig with the
		/// free-spin sound model. The remaining gift transitions use GiftSpinConfig; all of them
		/// except the start plan use the regular sound model.
		/// </summary>
		private void CreateGiftFreeSpinAnimation()
		{
			_gameStateMachine.StopToBeginGiftSpin.SetLazyAnimation(r => _actionPlanBuilder.BuildFreeSpinsLineAnimation(
				r.WinLines, r.ViewReels,
				_gameConfig.FreeSpinConfig,
				GameEnvironment.FreeSpinSoundModel));

			_gameStateMachine.MakeRequestToStopBeginGift.SetLazyAnimation(r => _actionPlanBuilder.BuildStopRegularSpinPlan(
				r.ViewReels,
				_gameConfig.FreeSpinConfig,
				GameEnvironment.FreeSpinSoundModel));

			// This lambda takes no parameter, so the start plan depends only on configs and the
			// sound model, not on a spin result.
			_gameStateMachine.GiftSpinToMakeRequest.SetLazyAnimation(() => _actionPlanBuilder.BuildStartSpinPlan(_gameConfig.GiftSpinConfig, GameEnvironment.FreeSpinSoundModel, _gameConfig.AnticipationConfig));

			// Stopping a gift spin goes through CheckAnticipationsBehavior with the returned
			// ViewReels, the same way the regular stop does.
			_gameStateMachine.MakeRequestToStopGift.SetLazyAnimation(r => _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels,
				_gameConfig.AnticipationConfig,
				_gameConfig.GiftSpinConfig,
				GameEnvironment.RegularSpinSoundModel));

			_gameStateMachine.StopToGiftSpin.SetLazyAnimation(r => _actionPlanBuilder.BuildFreeSpinsLineAnimation(
				r.WinLines, r.ViewReels,
				_gameConfig.GiftSpinConfig,
				GameEnvironment.RegularSpinSoundModel));

			_gameStateMachine.StopToEndGiftFreeSpin.SetLazyAnimation(r => _actionPlanBuilder.BuildFreeSpinsLineAnimation(
				r.WinLines, r.ViewReels,
				_gameConfig.GiftSpinConfig,
				GameEnvironment.RegularSpinSoundModel));

			// Entering gift-spin recovery calls Resume through ResetStateMachine. The current and
			// previous responses handed to it are not used.
			_gameStateMachine.GiftSpinRecovery.ParamedEntered += ResetStateMachine;
		}

		protected override void CreateReSpinAnimation()
		{
			_gameStateMachine.FreeSpinToRespin.SetLazyAnimation(r => _actionPlanBuilder.BuildFreeSpinsLineAnimation(
				r.WinLines, r.ViewReels,
				_gameConfig.FreeSpinConfig,
				GameEnvironment.RegularSpinSoundModel));

			_gameStateMachine.StopToReSpin.SetLazyAnimation(r => _actionPlanBuilder.BuildFreeSpinsLineAnimation(
				r.WinLines, r.ViewReels,
				_gameConfig.FreeSpinConfig,
				GameEnvironment.RegularSpinSoundModel));

			// The bang plan pairs the previous respin response with this one: it passes the old
			// and new win lines and reels, the collapsing win amount, and LinesCount times
			// Bet.Value. For example, 20 lines at a bet value of 5 gives 100.
			// Respin.PreviousResponse is read when the plan is built, not when it is registered.
			_gameStateMachine.RespinToStop.SetLazyAnimation(r => _actionPlanBuilder.BuildBangAnimation(
				_gameStateMachine.Respin.PreviousResponse.WinLines,
				r.WinLines,
				_gameStateMachine.Respin.PreviousResponse.ViewReels,
				r.ViewReels,
				_gameConfig.FreeSpinConfig,
				GameEnvironment.RegularSpinSoundModel,
				r.CollapsingWinAmount,
				r.LinesCount*r.Bet.Value));
		}

		protected override void CreateAutoSpinAnimation()
		{
		}

        protected override void CreateRegularSpinAnimation()
        {
            // The regular start plan likewise takes no response. The stop plan then checks
            // anticipations against the reels the server returned.
            _gameStateMachine.IdleToMakeRequest.SetLazyAnimation(() => _actionPlanBuilder.BuildStartSpinPlan(_gameConfig.RegularSpinConfig, GameEnvironment.RegularSpinSoundModel, _gameConfig.AnticipationConfig));

            _gameStateMachine.MakeRequestToStopRegularSpin.SetLazyAnimation(r => _actionPlanBuilder.CheckAnticipationsBehavior(r.ViewReels, _gameConfig.AnticipationConfig, _gameConfig.RegularSpinConfig, GameEnvironment.RegularSpinSoundModel));

            _gameStateMachine.RegularSpinToIdle.SetLazyAnimation(r => _actionPlanBuilder.BuildRegularLineAnimation(
                r.WinLines, r.ViewReels,
                _gameConfig.RegularSpinConfig,
                GameEnvironment.RegularSpinSoundModel));

            // A winning regular spin plays the regular line animation on its way into the respin
            // state.
            _gameStateMachine.RegularSpinToRespin.SetLazyAnimation(r => _actionPlanBuilder.BuildRegularLineAnimation(
                r.WinLines, r.ViewReels,
                _gameConfig.RegularSpinConfig,
                GameEnvironment.RegularSpinSoundModel));
        }

        private void ResetStateMachine(SpinResponse current, SpinResponse previous)
        {
            _gameStateMachine.Resume();
        }

        public void DoSkip()
        {
            // An animation exists only once its lazy plan has been built, so each one is
            // null-checked. Only animations still running are ended, in the order the checks
            // appear.
            if (_gameStateMachine.RegularSpinToRespin.Animation != null && !_gameStateMachine.RegularSpinToRespin.Animation.IsDone)
            {
                _gameStateMachine.RegularSpinToRespin.Animation.End();
            }

            if (_gameStateMachine.FreeSpinToRespin.Animation != null && !_gameStateMachine.FreeSpinToRespin.Animation.IsDone)
            {
                _gameStateMachine.FreeSpinToRespin.Animation.End();
            }

            if (_gameStateMachine.StopToFreeSpin.Animation != null && !_gameStateMachine.StopToFreeSpin.Animation.IsDone)
            {
                _gameStateMachine.StopToFreeSpin.Animation.End();
            }

            if (_gameStateMachine.FreeSpinToRespin.Animation != null && !_gameStateMachine.FreeSpinToRespin.Animation.IsDone)
            {
                _gameStateMachine.FreeSpinToRespin.Animation.End();
            }

            if (_gameStateMachine.StopToReSpin.Animation != null && !_gameStateMachine.StopToReSpin.Animation.IsDone)
            {
                _gameStateMachine.StopToReSpin.Animation.End();
            }
        }

        /// <summary>
        /// Spin input is passed straight to the state machine, which applies it to its current
        /// state.
        /// </summary>
        public override void DoSpin()
        {
            _gameStateMachine.DoSpin();
        }
        public override void DoStop()
        {}
    }
}
