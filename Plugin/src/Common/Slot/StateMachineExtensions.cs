using Evtero;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.States;
using Evtero.Actions;
using System;

namespace Plugin.Common.Slot
{
    public static class StateMachineExtensions
    {
		/// <summary>
		/// Sets a transition's animation to a LazyAction wrapping the factory and returns it; the
		/// factory is not called here.
		/// </summary>
		public static AbstractIntervalAction SetLazyAnimation<T>(this T @this, Func<AbstractIntervalAction> actionFactory) where T : AbstractTransition
		{
			var la = new LazyAction(actionFactory);
			@this.Animation = la;
			return la;
		}

		public static AbstractIntervalAction SetLazyAnimation<T>(this T @this, Func<SpinResponse, AbstractIntervalAction> actionFactory) 
			where T : AbstractTransition, IResponseTransition<SpinResponse>
		{
			// The response is read inside the lambda, so it is the transition's current response
			// when the factory runs, not when the animation is set.
			var la = new LazyAction(() => actionFactory(@this.CurrentResponse));
			@this.Animation = la;
			return la;
		}

		public static AbstractIntervalAction SetLazyAnimation<T>(this T @this, Func<SpinResponse, SpinResponse, AbstractIntervalAction> actionFactory) 
			where T : AbstractTransition, IResponseTransition<SpinResponse>
		{
			// Both responses are read when the factory runs, passed current first, then previous.
			var la = new LazyAction(() => actionFactory(@this.CurrentResponse, @this.PreviousResponse));
			@this.Animation = la;
			return la;
		}
	}
}
