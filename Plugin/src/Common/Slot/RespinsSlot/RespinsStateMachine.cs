/*
 * Extends the base game state machine with four respin states and connects them to the base
 * states. A response that starts respins goes from MakeRequest to Stop, then BeginRespins, then
 * Respins. From Respins the machine loops back to MakeRequest, and each later response passes Stop
 * and enters Respins again. Ending respins passes Stop into EndOfRespins, which can lead to Idle,
 * FreeSpin, GiftSpin or EndOfFreeSpins. Recovery enters RespinsRecovery from InitGame,
 * FreeSpinRecovery, GiftSpinRecovery, EndOfFreeSpins or BeginFreeSpins, and leaves only into
 * Respins. Bonus can return into any of the three respin phases. Which transition fires is decided
 * by the transition types, and all of them except RespinsToMakeRequest read the shared
 * ResponseHolder.
 */
namespace Plugin.Common.Slot.RespinsSlot
{
	using Evtero;
	using ReelsEngine.BaseGame.GameStateMachine;
	using ReelsEngine.BaseGame.GameStateMachine.States;
	using ReelsEngine.BaseGame.ReelNetAPI;
	using Plugin.Common.Slot.RespinsSlot.Transitions;
	using Plugin.Common.Slot.Slot.Slot57.Transitions;

	internal class RespinsStateMachine<TResponse> : GameStateMachine<TResponse> where TResponse : SpinResponse
	{
		public ResponseState<TResponse> BeginRespins { get; private set; }
		public ResponseState<TResponse> Respins { get; private set; }
		public ResponseState<TResponse> EndOfRespins { get; private set; }
		public ResponseState<TResponse> RespinsRecovery { get; private set; }

		public MakeRequestToStopBeginRespins<TResponse> MakeRequestToStopBeginRespins { get; private set; }
		public StopToBeginRespins<TResponse> StopToBeginRespins { get; private set; }

		public BeginRespinsToRespins<TResponse> BeginRespinsToRespins { get; private set; }


		public MakeRequestToStopRespins<TResponse> MakeRequestToStopRespins { get; private set; }
		public StopToRespins<TResponse> StopToRespins { get; private set; }
		public RespinsToMakeRequest RespinsToMakeRequest { get; private set; }


		public MakeRequestToEndRespins<TResponse> MakeRequestToEndRespins { get; private set; }
		public StopToEndRespins<TResponse> StopToEndRespins { get; private set; }
		public EndRespinsToIdle<TResponse> EndRespinsToIdle { get; private set; }
		public EndRespinsToFreeSpin<TResponse> EndRespinsToFreeSpin { get; private set; }
		public EndRespinsToGiftSpin<TResponse> EndRespinsToGiftSpin { get; private set; }
		public EndRespinsToEndFreeSpin<TResponse> EndRespinsToEndFreeSpin { get; private set; }

		public InitToRespinsRecovery<TResponse> InitToRespinsRecovery { get; private set; }
		public FreeSpinRecoveryToRespinsRecovery<TResponse> FreeSpinRecoveryToRespinsRecovery { get; private set; }
		public GiftSpinRecoveryToRespinsRecovery<TResponse> GiftSpinRecoveryToRespinsRecovery { get; private set; }
		public EndFreeSpinToRespinRecovery<TResponse> EndFreeSpinToRespinRecovery { get; private set; }
		public BeginFreeSpinToRespinRecovery<TResponse> BeginFreeSpinToRespinRecovery { get; private set; }
		public RespinsRecoveryToRespin<TResponse> RespinsRecoveryToRespin { get; private set; }

		public BonusToBeginRespins<TResponse> BonusToBeginRespins { get; private set; }
		public BonusToRespins<TResponse> BonusToRespins { get; private set; }
		public BonusToEndRespins<TResponse> BonusToEndRespins { get; private set; }

		public RespinsStateMachine(Game game, IFramePulse pulse, ISpinRequestor<TResponse> spinRequestor) : base(game, pulse, spinRequestor)
		{
		}

		protected override void CreateStates()
		{
			// The base states are created first; the names given here are the only labels the
			// respin states get in this code.
			base.CreateStates();
			BeginRespins = CreateState("BeginRespins");
			Respins = CreateState("Respins");
			EndOfRespins = CreateState("EndOfRespins");
			RespinsRecovery = CreateState("RespinsRecovery");
		}

		protected override void CreateTransitions()
		{
			// Base transitions are built first. The respin transitions below attach to base states
			// such as MakeRequest, Stop, Idle, FreeSpin and Bonus, so those states must already
			// exist.
			base.CreateTransitions();

			// This path starts the respins.
			MakeRequestToStopBeginRespins = new MakeRequestToStopBeginRespins<TResponse>(Stop, ResponseHolder);
			MakeRequest.AddTransition(MakeRequestToStopBeginRespins);
			StopToBeginRespins = new StopToBeginRespins<TResponse>(BeginRespins, ResponseHolder);
			Stop.AddTransition(StopToBeginRespins);
			BeginRespinsToRespins = new BeginRespinsToRespins<TResponse>(Respins, ResponseHolder);
			BeginRespins.AddTransition(BeginRespinsToRespins);


			// This path loops the respins, one request per respin.
			MakeRequestToStopRespins = new MakeRequestToStopRespins<TResponse>(Stop, ResponseHolder);
			MakeRequest.AddTransition(MakeRequestToStopRespins);
			StopToRespins = new StopToRespins<TResponse>(Respins, ResponseHolder);
			Stop.AddTransition(StopToRespins);
			// This is the only transition here built without the ResponseHolder.
			// RespinFooterEventSenderComponent listens to its Triggered event.
			RespinsToMakeRequest = new RespinsToMakeRequest(MakeRequest);
			Respins.AddTransition(RespinsToMakeRequest);


			// This path ends the respins and picks where play continues from EndOfRespins.
			MakeRequestToEndRespins = new MakeRequestToEndRespins<TResponse>(Stop, ResponseHolder);
			MakeRequest.AddTransition(MakeRequestToEndRespins);
			StopToEndRespins = new StopToEndRespins<TResponse>(EndOfRespins, ResponseHolder);
			Stop.AddTransition(StopToEndRespins);
			EndRespinsToIdle = new EndRespinsToIdle<TResponse>(Idle, ResponseHolder);
			EndOfRespins.AddTransition(EndRespinsToIdle);
			EndRespinsToFreeSpin = new EndRespinsToFreeSpin<TResponse>(FreeSpin, ResponseHolder);
			EndOfRespins.AddTransition(EndRespinsToFreeSpin);
			EndRespinsToGiftSpin = new EndRespinsToGiftSpin<TResponse>(GiftSpin, ResponseHolder);
			EndOfRespins.AddTransition(EndRespinsToGiftSpin);
			EndRespinsToEndFreeSpin = new EndRespinsToEndFreeSpin<TResponse>(EndOfFreeSpins, ResponseHolder);
			EndOfRespins.AddTransition(EndRespinsToEndFreeSpin);

			// These are the recovery entries. All five lead into the same RespinsRecovery state,
			// whose only exit goes to Respins.
			InitToRespinsRecovery = new InitToRespinsRecovery<TResponse>(RespinsRecovery, ResponseHolder);
			InitGame.AddTransition(InitToRespinsRecovery);
			FreeSpinRecoveryToRespinsRecovery = new FreeSpinRecoveryToRespinsRecovery<TResponse>(RespinsRecovery, ResponseHolder);
			FreeSpinRecovery.AddTransition(FreeSpinRecoveryToRespinsRecovery);
			GiftSpinRecoveryToRespinsRecovery = new GiftSpinRecoveryToRespinsRecovery<TResponse>(RespinsRecovery, ResponseHolder);
			GiftSpinRecovery.AddTransition(GiftSpinRecoveryToRespinsRecovery);
			EndFreeSpinToRespinRecovery = new EndFreeSpinToRespinRecovery<TResponse>(RespinsRecovery, ResponseHolder);
			EndOfFreeSpins.AddTransition(EndFreeSpinToRespinRecovery);
			BeginFreeSpinToRespinRecovery = new BeginFreeSpinToRespinRecovery<TResponse>(RespinsRecovery, ResponseHolder);
			BeginFreeSpins.AddTransition(BeginFreeSpinToRespinRecovery);
			RespinsRecoveryToRespin = new RespinsRecoveryToRespin<TResponse>(Respins, ResponseHolder);
			RespinsRecovery.AddTransition(RespinsRecoveryToRespin);

			// These let a bonus resume at the beginning, middle or end of respins.
			BonusToBeginRespins = new BonusToBeginRespins<TResponse>(BeginRespins, ResponseHolder);
			Bonus.AddTransition(BonusToBeginRespins);
			BonusToRespins = new BonusToRespins<TResponse>(Respins, ResponseHolder);
			Bonus.AddTransition(BonusToRespins);
			BonusToEndRespins = new BonusToEndRespins<TResponse>(EndOfRespins, ResponseHolder);
			Bonus.AddTransition(BonusToEndRespins);
		}
	}
}
