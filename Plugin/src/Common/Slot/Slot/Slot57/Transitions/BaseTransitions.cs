/*
 * Transition classes for the FreeFall state machine that route collapsing responses into respin
 * and recovery states. Most subclass ResponseTransition and supply only ResponseEventTest, a
 * predicate on the arriving response. The Repost variants also post a new SpinEvent through
 * RepostEvent. FreeSpinToRespin tests raw events itself against the shared ResponseHolder. The
 * recovery tests differ by IsCollapsing, free-spin count, IsGift and IsBonus.
 */
using Evtero.Actions;
using Evtero.Events;
using Evtero.States;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot57.Transitions
{
	public class BeginFreeSpinsToRespinRecovery<TResponse> : RepostResponseTransition<TResponse>
		where TResponse : SpinResponse
	{
		public BeginFreeSpinsToRespinRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		/// <summary>
		/// Posts a fresh SpinEvent to the machine, so spin-triggered transitions can fire next
		/// without a player spin.
		/// </summary>
		protected override void RepostEvent()
		{
			StateMachine.PostEvent(new SpinEvent());
		}

		/// <summary>
		/// Only non-gift free spins pass: the response must be collapsing, have at least one free
		/// spin, and have IsGift false. The transition below is the IsGift counterpart.
		/// </summary>
		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.IsCollapsing && re.Response.FreeSpins.Count > 0 && !re.Response.FreeSpins.IsGift;
		}
	}

	public class BeginGiftSpinsToRespinRecovery<TResponse> : RepostResponseTransition<TResponse>
		where TResponse : SpinResponse
	{
		public BeginGiftSpinsToRespinRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override void RepostEvent()
		{
			StateMachine.PostEvent(new SpinEvent());
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.IsCollapsing && re.Response.FreeSpins.Count > 0 && re.Response.FreeSpins.IsGift;
		}
	}

	public class EndFreeSpinToRespinRecovery<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public EndFreeSpinToRespinRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {}

        /// <summary>
        /// Any response event passes this test.
        /// </summary>
        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return true;
        }
    }

	/// <summary>
	/// Tests raw events instead of response events. It fires on a SpinEvent only when the current
	/// response has a win line and a previous response exists with at least one free spin.
	/// </summary>
	class FreeSpinToRespin<TResponse> : AbstractTransition, IResponseTransition<TResponse> where TResponse : SpinResponse
	{
		private readonly ResponseHolder<TResponse> responseHolder;

		public FreeSpinToRespin(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
		{
			this.responseHolder = responseHolder;
			TargetState = targetState;
		}

		protected override bool EventTest(Event e)
		{
			// PreviousResponse is null-checked before its FreeSpins is read, so the absence of a
			// previous response fails the test.
			return e is SpinEvent && CurrentResponse.WinLines.Count > 0 &&
				   PreviousResponse != null && PreviousResponse.FreeSpins.Count > 0;
		}

		public TResponse CurrentResponse
		{
			get { return responseHolder.CurrentResponse; }
		}

		public TResponse PreviousResponse
		{
			get { return responseHolder.PreviousResponse; }
		}
	}

	class FreespinRecoveryToRespinRecovery<TResponse> : ResponseTransition<TResponse>
        where TResponse : SpinResponse
    {
		public FreespinRecoveryToRespinRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {}

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
			// There is no IsGift check, so gift and non-gift free-spin recoveries both pass when
			// the response is collapsing.
			return re.Response.IsCollapsing && re.Response.FreeSpins.Count > 0;
        }
    }

	class GiftspinRecoveryToRespinRecovery<TResponse> : ResponseTransition<TResponse>
		where TResponse : SpinResponse
	{
		public GiftspinRecoveryToRespinRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.IsCollapsing && re.Response.FreeSpins.Count > 0 && re.Response.FreeSpins.IsGift ;
		}
	}

	class InitToRespinRecovery<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public InitToRespinRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			// Passes only a collapsing plain spin with no free spins and no bonus. Free-spin cases
			// are matched by the other recovery transitions.
			return re.Response.IsCollapsing && re.Response.FreeSpins.Count == 0 && !re.Response.IsBonus;
		}
	}
	
    public class RegularSpinToRespin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public RegularSpinToRespin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
        {

        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            // Any result with at least one win line passes. Collapse flags are not checked here.
            return re.Response.WinLines.Count > 0;
        }
    }
    
	class RespinRecoveryToRespin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public RespinRecoveryToRespin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return true;
        }
    }

	class RespinToStop<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public RespinToStop(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return true;
		}
	}

	class StopToEndFreeSpinsWithoutCollapsing<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public StopToEndFreeSpinsWithoutCollapsing(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
			// Passes a plain response (no bonus, scatter or collapse) with zero free spins, while
			// the previous response still had some; for example, a previous count of 1 and a
			// current count of 0.
			return !re.Response.IsBonus && !re.Response.IsScatter && !re.Response.IsCollapsing && re.Response.FreeSpins.Count == 0 && PreviousResponse.FreeSpins.Count > 0;
        }
    }

	public class StopToReSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public StopToReSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{}

		protected override void RepostEvent()
		{
			StateMachine.PostEvent(new SpinEvent());
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			// Passes during running free spins when the response is collapsing, neither bonus nor
			// scatter, has free spins remaining, and has IsBegin false.
			return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.FreeSpins.Count > 0 && !re.Response.FreeSpins.IsBegin && re.Response.IsCollapsing;
		}
	}
}
