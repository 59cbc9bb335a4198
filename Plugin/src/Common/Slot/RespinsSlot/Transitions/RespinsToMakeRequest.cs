namespace Plugin.Common.Slot.RespinsSlot.Transitions
{
	using Evtero.Events;
	using Evtero.States;
	using ReelsEngine.BaseGame.GameStateMachine.Events;

	/// <summary>
	/// Each respin is requested as a spin is: on the spin event that the transition into respins
	/// posts.
	/// </summary>
	internal class RespinsToMakeRequest : AbstractTransition
	{
		public RespinsToMakeRequest(AbstractState targetState)
		{
			TargetState = targetState;
		}

		protected override bool EventTest(Event e)
		{
			return e is SpinEvent;
		}
	}
}
