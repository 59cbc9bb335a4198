/*
 * Where in the game a purchase was started; PaymentServiceOps's Buy only writes it to the log.
 */
namespace Slots.Common.Payments
{
    public enum TransactionSource
    {
        ClassicRoom,
        InsufficientFundsRunOut,
        RunOutOfCoins,
        BuyMachine,
        DosUndo,
        BuyDblXP,
        BrivaRix,
        SuperBonusSpinAgain,
        SuperBonusAreYouSure,
        Panels,
        PaymentPopup,
        BuyCoins,
        MONETIZATION_DIALOG
    }
}
