namespace Plugin.Common.Slot.Components
{
    using System;
    using System.Threading.Tasks;
    using NameConventions;
    using ReelsEngine;
    using Plugin.Common.Slot.Events;
    using static Plugin.Common.Slot.Events.SlotEvents;
    using Plugin.Common.Slot.ReelEngineExtentions;
    using Slots.Common;
    using Slots.Common.Plugin.Model;

    /// <summary>
    /// Base progressive bonus component for games with bottom status line.
    /// </summary>
    internal class ProgressiveStartBonusComponent : StartBonusComponent, IListener<ProgressiveBonusCompleted>
    {
        protected IRequestFacade _requestFacade;

        protected StartGameResponse _startGameResponse;

        private Task<StartGameResponse> _pendingStartGameResponse;

		public override void Load(Slot.LoadContext context) {
			base.Load(context);
			_requestFacade = context.RequestFacade;
		}

		/// <summary>
		/// Subscribes this component to messages of other components.
		/// </summary>
        public override void Subscribe()
        {
			base.Subscribe();
			MachineEnvironment.EventAggregator.AddListener(this);
		}

		/// <summary>
		/// Unsubscribes this component from messages of other components.
		/// </summary>
        public override void Unsubscribe()
        {
			base.Unsubscribe();
			MachineEnvironment.EventAggregator.RemoveListener(this);
		}

		/// <summary>
		/// Stores a fresh start-game response after a progressive bonus ends, so StartBonus can use
		/// it without another request.
		/// </summary>
		public async void Handle(ProgressiveBonusCompleted message) {
			var pending = GetStartGameResponse();
			_pendingStartGameResponse = pending;
			var response = await pending;
			if (_pendingStartGameResponse == pending) {
				_startGameResponse = response;
			}
		}
        
		/// <summary>
		/// Called only once right after call Initialize if game was actually restored.
		/// </summary>
        protected override async void OnBonusRecovery()
        {
			// The popup events bracket the restored bonus, so other components treat it as an open
			// pop-up.
			MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();
            await StartBonus(true);
			MachineEnvironment.EventAggregator.SendMessage<PopupIsClosed>();
		}

		private async Task ShowGlobalOverlay(int time) {
			ShowGlobalOverlayEvent overlayProvider = new ShowGlobalOverlayEvent();
			MachineEnvironment.EventAggregator.SendMessage(overlayProvider);
			// Disposing the overlay when the delay ends hides it again, so the restored bonus
			// start animations stay covered for the given time.
			using (overlayProvider.Overlay) {
				// Some spesific delay to hide start animations after restoring bonus
				await Task.Delay(time);
			}
		}

		/// <summary>
        /// Starts the bonus logic.
        /// </summary>
        protected async override Task StartBonus(bool isRestored)
        {
			if (isRestored) {
				await ShowGlobalOverlay(500);
			}
			Awaiter<bool> waiter = new Awaiter<bool>(true);
			bool bonusCompleted = true;
			waiter.AddRef();
			MiniGame.StartParams startParams = GetStartParams(isRestored);			
			MachineEnvironment.EventAggregator.SendMessage(new OnBonus(waiter, startParams));

			await waiter;

            // A false result means the bonus was not played through, so the server is asked to
            // cancel the restore; failures are ignored because the start-game response below
            // decides what happens next.
            if (!waiter.Result)
            {
                try
                {
                    var response = await _gameService.CancelBonusRestore(_gameInfo.gameTypeId, _gameInfo.gameSubTypeId);
                    bonusCompleted = response.bonusGameCompleted;
                }
                catch (OperationCanceledException)
                { 
                    // We can live with this - lets try again
                }
                catch (Exception) 
                {
                    // We can live with this - lets try again
                }
            }
            MachineEnvironment.EventAggregator.SendMessage<BonusFinished>();

			// The response may already be set or being fetched by Handle; otherwise the server is called here.
			if (_startGameResponse == null && _pendingStartGameResponse != null) {
				_startGameResponse = await _pendingStartGameResponse;
			}
			if (_startGameResponse == null) {
				_startGameResponse = await GetStartGameResponse();
			}

	        // This overwrites the value from CancelBonusRestore, so only the start-game response
	        // decides whether the bonus is over.
	        bonusCompleted = _startGameResponse.bonusGameCompleted;

	        if (startParams.ProgressiveBonusId > 0)
	        {
		        MachineEnvironment.EventAggregator.SendMessage<ProgressiveBonusFinished>(new ProgressiveBonusFinished(_startGameResponse.lastSpinResult, startParams));		       
	        }

			// Cleared so the next bonus does not reuse a stale response.
			_startGameResponse = null;
			_pendingStartGameResponse = null;
			
			if (bonusCompleted) {
				ResumeSlot(bonusCompleted);
			} else {
				// If the bonus is not complete, it starts again as restored, with the overlay
				// shown again; this repeats until the server reports it as completed.
				await StartBonus(true);
			}
		}

        /// <summary>
        /// Gets the data which is send to the mini-game on bonus start.
        /// </summary>
        protected override MiniGame.StartParams GetStartParams(bool isRestored)
        {
	        int roundIndex = 
		        (_responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult).bonusChoosenRoom;

	        // A round index of -1 becomes 0, so the mini-game starts at the first round.
	        if (roundIndex < 0) // -1 if not found
	        {
		        roundIndex = 0;
	        }
			return new MiniGame.StartParams() {
				IsRestored = isRestored,
				ProgressiveBonusId = roundIndex,
				StartRound = roundIndex,
				LinesCount = _gameFeatureManager.LinesCount,
				Bet = _gameFeatureManager.Feature
			}; 
        }

        /// <summary>
        /// Tries to call the api for starting spin until it success and returns the response. 
        /// </summary>
        protected async Task<StartGameResponse> GetStartGameResponse()
        {
            StartGameResponse response = null;
            try
            {
	            // The token is never cancelled, so the call repeats until it succeeds; if it still
	            // throws, null is returned.
	            using (var ts = new System.Threading.CancellationTokenSource())
		            response = await _requestFacade.CallAndRepeatWhileFails(
			            async () => await _gameService.StartGameAsync(_gameInfo.gameTypeId, _gameInfo.gameSubTypeId), ts.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
			return response;
        }
    }
}
