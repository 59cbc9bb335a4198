/*
 * A slot component base that, when loaded, fetches the spin-response game state machine from the
 * game environment and keeps it in a protected field for derived classes.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using Plugin.Common.Slot.Components;
using ReelsEngine.BaseGame;
using Plugin.Common.Slot.Slot;

namespace Plugin.Common.Slot.SlotEventSenders
{
	class BaseEventSender : SlotComponent
	{
		protected GameStateMachine<ReelsEngine.BaseGame.ReelNetAPI.SpinResponse> _gameStateMachine;
		public override void Load (LoadContext context)
		{
			_gameStateMachine = context.GameEnvironment.GetGameStateMachine<GameStateMachine<ReelsEngine.BaseGame.ReelNetAPI.SpinResponse>>();
		}
	}
}
