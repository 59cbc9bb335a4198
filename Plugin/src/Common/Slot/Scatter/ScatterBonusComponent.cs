/*
 * Base for components that run a slot bonus when a scatter happens and pass its result to
 * ProcessResult in a subclass. Load and Initialize also forward to the bonus. The Scatter entry
 * handler is attached only after MakeRequest is first entered. A scatter already present in the
 * restored spin result is instead handled from OnSlotStarted. The bonus runs only when the spin's
 * minigame id equals the bonus id, and a cancelled run ends silently without calling
 * ProcessResult.
 */
namespace Plugin.Common.Slot.Scatter
{
	using System;
	using Evtero.States;
	using ReelsEngine;
	using ReelsEngine.BaseGame.GameStateMachine;
	using ReelsEngine.BaseGame.ReelNetAPI;
	using Plugin.Common.Slot.Components.ProgressPanel;
	using Plugin.Common.Slot.EnvironmentComponents;
	using Plugin.Common.Slot.Events;
	using Plugin.Common.Slot.Slot;
	using Slots.Common;
	using Slots.Common.Plugin.Model;

	internal abstract class ScatterBonusComponent : EnvironmentComponent
	{
		protected ResponseWrapper ResponseWrapper;
		private readonly SlotBonus _scatterBonus;

		protected GameStateMachine<SpinResponse> GameStateMachine;

		protected SpinResult SpinResult
		{
			get { return ResponseWrapper.SpinResult ?? ResponseWrapper.GameResponse.lastSpinResult; }
		}

		protected abstract void ProcessResult(SlotBonusResult result);

		public override void Load(LoadContext context)
		{
			ResponseWrapper = context.ResponseWrapper;
			GameStateMachine = context.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
			_scatterBonus.Load(context);
		}

		public override void Initialize()
		{
			_scatterBonus.Initialize();
		}

		public override void OnSlotStarted()
		{
			if (SpinResult.scatter)
				ScatterOnEntered();
		}

		public override void Subscribe()
		{
			GameStateMachine.MakeRequest.Entered += MakeRequestOnEntered;
		}

		private void MakeRequestOnEntered()
		{
			// The handler removes itself, so the switch to the Scatter hook happens only once per
			// subscription.
			GameStateMachine.MakeRequest.Entered -= MakeRequestOnEntered;
			GameStateMachine.Scatter.Entered += ScatterOnEntered;
		}

		public override void Unsubscribe()
		{
			if (GameStateMachine != null)
			{
				GameStateMachine.Scatter.Entered -= ScatterOnEntered;
				GameStateMachine.MakeRequest.Entered -= MakeRequestOnEntered;
			}
		}

		protected ScatterBonusComponent(SlotBonus scatterBonus)
		{
			_scatterBonus = scatterBonus;
		}

		private async void ScatterOnEntered()
		{
			try
			{
				// Scatters for other minigame ids are ignored here, and this component neither
				// processes nor resumes anything for them.
				if (SpinResult.minigameId == _scatterBonus.BonusId)
				{
					MachineEnvironment.EventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
					var result = await _scatterBonus.Run(SpinResult);
					ProcessResult(result);
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
		}
	}
}
