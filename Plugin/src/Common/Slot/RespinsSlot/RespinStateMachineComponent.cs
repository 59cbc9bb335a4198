/*
 * Creates the respins state machine instead of the base one, with this component as its spin
 * requestor, and makes it the environment's active state machine.
 */
namespace Plugin.Common.Slot.RespinsSlot
{
	using Plugin.Common.Slot.Slot;
	using ReelsEngine.BaseGame.ReelNetAPI;

	internal class RespinStateMachineComponent : NewGameStateMachineComponent
	{
		protected override void CreateGameStateMachine()
		{
			_gameStateMachine = new RespinsStateMachine<SpinResponse>(_game, _framePulse, this);
			_gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
		}
	}
}
