/*
 * Connects a free-fall game state machine to a FreeFallFooter. After a spin state exits with
 * winning lines and no scatter, the footer switches to skip. The skip message is shown only the
 * first time per component. A stop press, or a stop-auto-spin press after a winning spin, closes
 * the message and makes the reels game skip. Decelerate and Stop are handled as no-ops. When free
 * spins end, both free-spin modes are turned off.
 */
using Evtero;
using Evtero.Events;
using Evtero.Scene;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using static Plugin.Common.Slot.Events.FooterEvents;
using static Plugin.Common.Slot.Events.ReelsEvents;
using Slots.Common;
using Plugin.Common.Slot.Slot.Slot57;


namespace Plugin.Common.Slot.Footer
{
    class FreeFallFooterComponent : FooterWithGameStateMachine, IListener<StopAutoSpinPressed>
    {
        protected bool _isNeedShowSkipMessage = true;

        protected FreeFallFooter _freeFallFooter;

        public override void Initialize()
        {

            base.Initialize();

            // Handlers below are attached only when the state machine is a
            // FreeFallGameStateMachine.
            _gameStateMachine = _gameStateMachine as FreeFallGameStateMachine<SpinResponse>;

            if (_gameStateMachine != null)
            {
                // Leaving any of the Stop, FreeSpin or RegularSpin states passes the response to
                // ToSkip.
                _gameStateMachine.Stop.ParamedExited += (current, previous) => ToSkip(current);
				_gameStateMachine.FreeSpin.ParamedExited += (current, previous) => ToSkip(current);
				_gameStateMachine.RegularSpin.ParamedExited += (current, previous) => ToSkip(current);

                _gameStateMachine.Idle.Entering += () => Footer.ToIdleSpin();


            }
        }

        protected virtual void ToSkip(SpinResponse response)
		{
			// Skip is offered only for wins on lines that are not scatter results.
			if (response.WinLines.Count > 0 && !response.IsScatter)
			{
                ToSkipInternal(response);
			}
		}

        protected void ToSkipInternal(SpinResponse response)
        {
            // Shown only once, since nothing here sets the flag back to true.
            if (_isNeedShowSkipMessage)
			{
				_isNeedShowSkipMessage = false;
				
                _footer.ShowInfoMessage(FreeFallFooter.SKIP_SHOW_MESSAGE, true);
			}

			_freeFallFooter.ToSkip();
        }

		public override void Handle(StopPressed message)
		{
            // A stop press during skip closes the message, asks the reels game to skip and puts
            // the footer into busy spin.
            _freeFallFooter.CloseSkipMessage();

			((FreeFallReelsGame)_reelsGame).DoSkip();
			_footer.ToBusySpin();
		}

		/// <summary>
		/// Empty overrides replace the base handling of Decelerate and Stop.
		/// </summary>
		public override void Handle(Decelerate message)
		{
			
		}

		public override void Handle(Stop message)
		{
			
		}

		public override void Handle(ReelsEngine.EventArgs.FreeSpins.End message)
		{
		    _footer.SetFreeSpinMode(false);
			_footer.SetAdditionalFreeSpinsMode(false);
			
			// Clears _skipIdle when free spins end.
			_skipIdle = false;
		}

		protected override SpinStopFooter CreateFooter(Plugin.Common.Slot.Slot.LoadContext context, SceneObject standardFooterScene)
		{
            _freeFallFooter = new FreeFallFooter(standardFooterScene, context.ResponseWrapper.AutoSpinEnabled, IsMaxBetMode, context.EventAggregator);
            return _freeFallFooter;
		}


        public void Handle(StopAutoSpinPressed message)
        {
            // Only a winning response at Idle is skipped. Otherwise the press does nothing here.
            if (_gameStateMachine.Idle.CurrentResponse.WinLines.Count > 0)
            {
                _freeFallFooter.CloseSkipMessage();

                ((FreeFallReelsGame)_reelsGame).DoSkip();
                _footer.ToBusySpin();
            }

        }
    }
}
