/*
 * Shared context passed to each IDosState.Handle. It exposes request, game, payment, screen, TRS,
 * device, overlay and event-stream services, the DOS cancellation token and a read-only data
 * provider. Bet, collect and currency responses come back through UpdateData and
 * UpdateCurrencyInfo. ToNextRound advances the round, and DosState is read-write alongside
 * ProcessState, which runs a given state. CompleteDos ends the flow. Cheat and UndoLastRound are
 * settable flags on the context.
 */
using BrivaRix.Common.Managers.TotalRewardSocial;
using BrivaRix.Common.Payment;
using BrivaRix.Common.Screens.DOS;
using BrivaRix.Common.Screens.Overlay;

using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.DeviceInfo;
using Slots.Common.Lobby.Model.DOS;
using Slots.Common.Lobby.Model.Payments;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;

using System.Threading;

namespace BrivaRix.Common.Stages
{
    public interface IDosContext
    {
        RequestFacade RequestFacade { get; }

        GameService GameService { get; }

        IPaymentFacade PaymentFacade { get; }

        DosScreen DosScreen { get; }

        CancellationToken DosToken { get; }

        void UpdateData(DosBetResponse response);

        void UpdateData(DOSCollectResponse response);

        void UpdateCurrencyInfo(DosCurrencyInfo currencyInfo);

        void ToNextRound();

        IDosDataProvider DosDataProvider { get; }

        System.Threading.Tasks.Task ProcessState(IDosState dosState);

        IDosState DosState { get; set; }

        void CompleteDos();

        IGameSession GameSession { get; }

        ApiRequest.Cheat Cheat { get; set; }

        IScreenFactory ScreenFactory { get; }

        bool UndoLastRound { get; set; }

        ITrsController TrsController { get; }

        IDeviceInfo DeviceInfo { get; }

        ILoadingOverlayManager OverlayManager { get; }

        IEventStreamWritersFactory EventStreamWritersFactory { get; }
    }
}
