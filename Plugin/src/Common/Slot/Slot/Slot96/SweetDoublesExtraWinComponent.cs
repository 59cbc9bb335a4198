/*
 * Drives the background blink animation from the spin result. Load stores the scene, Initialize
 * finds its blink object, ProcessEnvironment takes the game state machine, and Subscribe registers
 * for Accelerate messages; Initialize and ProcessEnvironment must run before Run. Run picks one
 * win level and posts it after a reset to default, and Accelerate resets to default.
 */
using BrivaRix.Common.Utils;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using static Plugin.Common.Slot.Events.ReelsEvents;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot96
{
	/// <summary>
	/// Компонент обавляющий анимацию бликов для мега и большого выигрыша на фоне
	/// </summary>
	internal class SweetDoublesExtraWinComponent : EnvironmentComponent, IRunnerComponent, IListener<Accelerate>
	{
		private const string DEFAULT_PATTERN = "default";
		private SceneObject _slotScene;
		private SceneObject _blinkAnimation;
		private GameStateMachine<SpinResponse> _gameStateMachine;

		public override void Load(LoadContext context)
		{
			_slotScene = context.Scene;
		}
		public override void Initialize()
		{
			_blinkAnimation = _slotScene.BFSearch<SceneObject>("blink");
		}

		public override void Subscribe()
		{
			MachineEnvironment.EventAggregator.AddListener(this);
		}

		public override void Unsubscribe()
		{
			MachineEnvironment.EventAggregator.RemoveListener(this);
		}

		public override void ProcessEnvironment(MachineEnvironment environment)
		{
			_gameStateMachine = environment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
		}
		public void Run(ReelsEngine.Awaiter<bool> awaiter)
		{
			var winState = SweetDoublesWinState.None;

			// The checks are ordered, so mega wins over big and big over small. Small needs only a
			// positive win amount in the stop response, and no win posts nothing.
			if (CommunicationComponentsManager.GetMessage("MegaWinComponent") != null)
			{
				winState = SweetDoublesWinState.Mega;
			}
			else if (CommunicationComponentsManager.GetMessage("BigWinComponent") != null)
			{
				winState = SweetDoublesWinState.Big;
			}
			else if (_gameStateMachine.Stop.CurrentResponse.WinAmount > 0)
			{
				winState = SweetDoublesWinState.Small;
			}

			if (winState != SweetDoublesWinState.None)
			{
				// Posting default first resets the pattern before the win level is applied.
				_blinkAnimation.PostStateMachineEvent(DEFAULT_PATTERN);
				_blinkAnimation.PostStateMachineEvent(winState.GetName());
			}			
		}

		public void Handle(Accelerate message)
		{
			_blinkAnimation.PostStateMachineEvent(DEFAULT_PATTERN);
		}
	}
}
