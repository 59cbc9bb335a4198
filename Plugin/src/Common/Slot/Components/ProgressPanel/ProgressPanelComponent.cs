using System;
using Evtero.Events;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Events;
using Plugin.Common.Slot.Slot;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Components.ProgressPanel
{
	/// <summary>
	/// Keeps a progress panel in step with the progressive state of ProgressId (the n-th
	/// progressive state of a spin, from 1) and plays the progress bonus once the state is full.
	/// </summary>
	internal class ProgressPanelComponent : EnvironmentComponent
	{
		protected readonly ProgressPanel Panel;
		private readonly SlotBonus _progressBonus;

		protected ResponseWrapper ResponseWrapper;
		protected GameStateMachine<SpinResponse> GameStateMachine;

		protected ProgressPanelComponent(ProgressPanel progressPanel, SlotBonus progressBonus)
		{
			Panel = progressPanel;
			_progressBonus = progressBonus;
		}

		public int ProgressId { get; private set; }

		public ProgressPanelComponent WithId(int progressId)
		{
			ProgressId = progressId;
			return this;
		}

		/// <summary>
		/// The last spin, or the last spin of the game response before any spin was made.
		/// </summary>
		protected SpinResult SpinResult
		{
			get { return ResponseWrapper.SpinResult ?? ResponseWrapper.GameResponse.lastSpinResult; }
		}

		/// <summary>
		/// Null when the spin carries no state for ProgressId.
		/// </summary>
		protected ProgressiveState ProgressiveState
		{
			get
			{
				var states = SpinResult.progressiveStates;
				return states != null && ProgressId > 0 && ProgressId <= states.Count ? states[ProgressId - 1] : null;
			}
		}

		protected SpinResponse CurentResponse
		{
			get { return GameStateMachine.Stop.CurrentResponse; }
		}

		public override void Load(LoadContext context)
		{
			base.Load(context);
			ResponseWrapper = context.ResponseWrapper;
			GameStateMachine = context.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
			_progressBonus.Load(context);
		}

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			Panel.Initialize(environment.SlotScene, environment);
		}

		public override void Initialize()
		{
			_progressBonus.Initialize();
			var state = ProgressiveState;
			if (state != null)
				Panel.InitProgress(state);
		}

		public override void Subscribe()
		{
			GameStateMachine.InitToIdle.Triggered += OnInitToIdle;
			GameStateMachine.Stop.Entered += OnStopEntered;
		}

		public override void Unsubscribe()
		{
			// Unsubscribe may run before Load has set the state machine.
			if (GameStateMachine != null)
			{
				GameStateMachine.InitToIdle.Triggered -= OnInitToIdle;
				GameStateMachine.Stop.Entered -= OnStopEntered;
			}
		}

		/// <summary>
		/// A game that reopens with a full progress plays the bonus straight away.
		/// </summary>
		protected virtual void OnInitToIdle(Event @event)
		{
			if (IsProgressFull(ProgressiveState))
				RunBonus();
		}

		private async void OnStopEntered()
		{
			var state = ProgressiveState;
			if (state == null)
				return;

			try
			{
				await Panel.UpdateProgress(state, SpinResult);
				if (IsProgressFull(state))
					RunBonus();
			}
			catch (OperationCanceledException)
			{
			}
		}

		private static bool IsProgressFull(ProgressiveState state)
		{
			return state != null && state.progressiveSize > 0 && state.currentProgress >= state.progressiveSize;
		}

		private async void RunBonus()
		{
			try
			{
				MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
				var result = await _progressBonus.Run(SpinResult);
				ProcessBonusResult(result);
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// The panel starts again from the first step.
		/// </summary>
		protected virtual void ProcessBonusResult(SlotBonusResult result)
		{
			var state = ProgressiveState;
			if (state == null)
				return;

			state.currentProgress = 0;
			Panel.InitProgress(state);
		}
	}
}
