/*
 * Shared top panel contract that starts coin and double XP purchases and handles game-resume,
 * purchase-restore and user-info events. It also shows toasts, updates every frame and initializes
 * the deposit box asynchronously for new sessions or lobby stages.
 */
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Events;
using Slots.Common.Payments;

namespace BrivaRix.Common.Stages.Panels
{
    public interface ITopPanelController
    {
        /// <summary>
        /// tranFunnelId may be null, and transactionSource is Panels when omitted.
        /// </summary>
        void BuyCoins(ulong? tranFunnelId, TransactionSource transactionSource = TransactionSource.Panels);
        void BuyDoubleXp();
        void Handle(GameResumedEvent message);
        void Handle(PurchaseRestoredEvent message);
        void Handle(PurchaseRestoreFailedEvent message);
        void Handle(UserInfoLoadedEvent message);
        bool IsPanelVisible { get; set; }
        /// <summary>
        /// line1 and state default to null, so a one-line toast needs only line0.
        /// </summary>
        void ShowToast(string line0, string line1 = null, FastString state = null);
        void Unload();
        void Update(GameTime time);
        Task InitDepositBox(bool isNewSession, bool isLobbyStage);
    }
}
