/*
 * Loads a fresh start-game response when a spin ends free spins, and later copies the pending
 * respin data from it into the current Stop response and spin result. Run checks the Stop state:
 * if the current response has no free spins but the previous one did, it requests the start-game
 * data, retrying while the call fails, and keeps the result. Load must run before Subscribe and
 * Run, since both use the state machine it looks up. When the EndOfFreeSpins state is entered, the
 * handler applies the kept response and then discards it.
 */
namespace Plugin.Common.Slot.RespinsSlot
{
	using System;
	using Evtero.States;
	using ReelsEngine;
	using ReelsEngine.BaseGame.GameStateMachine.States;
	using ReelsEngine.BaseGame.ReelNetAPI;
	using Plugin.Common.Slot.Components;
	using Plugin.Common.Slot.Slot;
	using Slots.Common;
	using Slots.Common.Plugin.Model;
	using StartGameResponse = Slots.Common.Plugin.Model.StartGameResponse;

	internal class EndGiftSpinToRespinRecoveryComponent : SlotComponent, IRunnerComponent
	{
		private StartGameResponse _recoveryResponse;
		private RespinsStateMachine<SpinResponse> _respinsStateMachine;
		private LoadContext _loadContext;

		/// <summary>
		/// Uses the wrapper's current spin result, or the game response's last spin result when no
		/// current one is set.
		/// </summary>
		protected SpinResult SpinResult
		{
			get { return _loadContext.ResponseWrapper.SpinResult ?? _loadContext.ResponseWrapper.GameResponse.lastSpinResult; }
		}

		public override void Load(LoadContext context)
		{
			_respinsStateMachine = context.GameEnvironment.GetGameStateMachine<RespinsStateMachine<SpinResponse>>();
			_loadContext = context;
		}

		public override void Subscribe()
		{
			_respinsStateMachine.EndOfFreeSpins.Entered += EndOfFreeSpinsOnEntered;
		}

		private void EndOfFreeSpinsOnEntered()
		{
			// Data is copied only when the recovered response still has respins left; with zero or
			// no response, nothing is copied.
			if (_recoveryResponse != null && _recoveryResponse.lastSpinResult.reSpinCount > 0)
			{
				_respinsStateMachine.Stop.CurrentResponse.ReSpinCount = _recoveryResponse.lastSpinResult.reSpinCount;
				_respinsStateMachine.Stop.CurrentResponse.CollapsingWinAmount = _recoveryResponse.lastSpinResult.collapsingWinAmount;

				SpinResult.restoredIconsIndexes = _recoveryResponse.lastSpinResult.restoredIconsIndexes;
				SpinResult.features = _recoveryResponse.lastSpinResult.features;
			}

			// Cleared in every case, so the next EndOfFreeSpins entry cannot reuse an old
			// response.
			_recoveryResponse = null;
		}

		public override void Unsubscribe()
		{
			_respinsStateMachine.EndOfFreeSpins.Entered -= EndOfFreeSpinsOnEntered;
		}

		public async void Run(Awaiter<bool> awaiter)
		{
			if (_respinsStateMachine.Stop.CurrentResponse.FreeSpins.Count == 0 && _respinsStateMachine.Stop.PreviousResponse.FreeSpins.Count > 0)
			{
				// The extra reference keeps the awaiter from completing until the start-game call
				// returns.
				awaiter.AddRef();
				_recoveryResponse = await _loadContext.RequestFacade.CallAndRepeatWhileFails(() => _loadContext.GameService.StartGameAsync(_loadContext.GameInfo.gameTypeId, _loadContext.GameInfo.gameSubTypeId), _loadContext.CancellationTokenSource.Token);
				awaiter.Release();
			}
		}
	}
}
