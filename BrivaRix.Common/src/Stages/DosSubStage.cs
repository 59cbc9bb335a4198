/*
 * Runs the DOS sub-stage and serves as the context its states act on. OnRun creates the data
 * provider, loads the DOS screen, subscribes to its cancel event, starts the state loop and shows
 * the screen modally until the stage completion task finishes. ProcessState keeps calling Handle
 * on the current DosState, and each state sets the next one, until a DOSExitState is reached.
 * CompleteDos finishes the stage with the provider's level-up info and the UndoLastRound flag.
 */
using System;
using System.Threading.Tasks;
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Payment;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Overlay;
using BrivaRix.Common.Stages.DOS.Enums;
using BrivaRix.Common.Stages.DOS;
using BrivaRix.Common.Stages.DOS.DosStates;
using Evtero;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.DeviceInfo;
using Slots.Common.Lobby.Model.DOS;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using BrivaRix.Common.Screens.DOS;
using BrivaRix.Common.Screens.Popups;
using XLog;

// ReSharper disable InconsistentNaming

namespace BrivaRix.Common.Stages
{
	public class DosSubStage : StageBase<DosStageParams, StageResultBase>, IDosContext
	{
		private const string RED_CARD = "RED";
		private const string BLACK_CARD = "BLACK";

		private const string SPADES = "spades";
		private const string HEARTS = "hearts";
		private const string DIAMONDS = "diamonds";
		private const string CLUBS = "clubs";

		private const string COINS = "COINS";
		private const string DOUBLE_XP = "DOUBLE_XP";
		private const string COLLECT_COMPENSATION_COINS = "COMPENSATION_COINS";
		private const string COLLECT_DOUBLE_XP = "COMPENSATION_DOUBLE_XP";
		public override IViewContext Screen { get { return DosScreen; } }

		/// <summary>
		/// States pass this stage's cancellation token to their requests, as DosCurrencyCostsState
		/// does when it fetches the payment page.
		/// </summary>
		public System.Threading.CancellationToken DosToken { get { return CancellationToken; } }

		public GameService GameService { get; private set; }

		public RequestFacade RequestFacade { get; private set; }

		public IPaymentFacade PaymentFacade { get; private set; }

		public ITrsController TrsController { get; private set; }

		public ApiRequest.Cheat Cheat { get; set; }
		public bool UndoLastRound { get; set; }
		public IDosDataProvider DosDataProvider { get; private set; }
		/// <summary>
		/// The same instance as DosDataProvider, seen through the interface whose setters
		/// UpdateData, UpdateCurrencyInfo and CompleteDos use.
		/// </summary>
		private IDosDataProviderInitializeble DosDataProviderInitializeble { get; set; }
		public DosScreen DosScreen { get; private set; }

		public void ToNextRound()
		{
			Parameters.CurrentRound++;
		}

		public IGameSession GameSession { get; private set; }
		public IScreenFactory ScreenFactory { get; private set; }
		public IDosState DosState { get; set; }
		public IDeviceInfo DeviceInfo { get; private set; }
		public ILoadingOverlayManager OverlayManager { get; private set; }
		public IEventStreamWritersFactory EventStreamWritersFactory { get; private set; }

		public void CompleteDos()
		{
			CompleteStage(new DosStageResult(DosDataProviderInitializeble.DosLevelUpInfo, UndoLastRound));
		}

		public void UpdateData(DosBetResponse response)
		{
			DosDataProviderInitializeble.SetBetResponse(response);
		}

		public void UpdateData(DOSCollectResponse response)
		{
			DosDataProviderInitializeble.SetCollectResponse(response);
		}

		public void UpdateCurrencyInfo(DosCurrencyInfo currencyInfo)
		{
			DosDataProviderInitializeble.SetCurrencyInfo(currencyInfo);
		}

		public async Task ProcessState(IDosState dosState)
		{
			DosState = dosState;
			// Each Handle may replace DosState, for example DosBuyState sets DosCloseState first.
			// The loop ends only when a state sets DOSExitState or Handle throws.
			while (!(DosState is DOSExitState))
			    await DosState.Handle(this);
		}

		/// <summary>
		/// Starts the state loop in DosRecoveryState when resuming, and in DosStartState otherwise.
		/// </summary>
		private async void OnScreenReady()
		{
			if (Parameters.IsRecovery)
			    await ProcessState(new DosRecoveryState());
			else
			    await ProcessState(new DosStartState());
		}

		public DosSubStage(IScreenFactory screenFactory, GameService gameService, IPaymentFacade paymentFacade,
			RequestFacade requestFacade, IGameSession gameSession, ITrsController trsController, IDeviceInfo deviceInfo,
			ILoadingOverlayManager overlayManager, IEventStreamWritersFactory esWritersFactory)
		{
			ScreenFactory = screenFactory;
			GameService = gameService;
			PaymentFacade = paymentFacade;
			RequestFacade = requestFacade;
			GameSession = gameSession;
			TrsController = trsController;
			DeviceInfo = deviceInfo;
			OverlayManager = overlayManager;
			EventStreamWritersFactory = esWritersFactory;
		}

		protected override async void OnRun()
		{
			// Each run gets a fresh provider, initialized from the parameters before the screen is
			// created and given the provider.
			DosDataProviderInitializeble = new DosDataProvider();
			DosDataProvider = DosDataProviderInitializeble;

			UndoLastRound = false;
			DosDataProviderInitializeble.Initialize(Parameters, TrsController);

			DosScreen = await ScreenFactory.DOSScreen();

			// If the stage was cancelled while the screen loaded, it completes with an empty
			// result and skips subscribing and showing the screen.
			if (CancellationToken.IsCancellationRequested)
			{
				CompleteStage(StageResultBase.Empty);
				return;
			}

			Subscribe();

			DosScreen.Initialize(DosDataProvider);

			// Not awaited: the state loop runs alongside the modal screen shown next.
			OnScreenReady();

			// Returns when the stage completion task finishes, and CompleteDos is then called.
			await Parent.Screen.ShowModalScreen(DosScreen, StageCompletionSource.Task);

			CompleteDos();
		}

		protected override void OnUnload()
		{
			base.OnUnload();
			Unsubscribe();
			// Disposes the screen once and clears the reference, so a later unload skips this
			// block.
			if (DosScreen != null) {
				DosScreen.Dispose();
				DosScreen = null;
			}
		}

		private void Subscribe()
		{
			// The screen's cancel event finishes the stage through CompleteDos.
			DosScreen.OnCanceled += () => { CancelDos(); };
			DosScreen.Subscribe();
		}

		private void Unsubscribe()
		{
			if (DosScreen != null)
				DosScreen.Unsubscribe();
		}

		private void CancelDos()
		{
			CompleteDos();
		}
	}
}
