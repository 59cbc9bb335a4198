/*
 * Kinds of purchase; IAP is 0 and the rest follow in order.
 */
namespace Slots.Common.Lobby.Model.Payments
{
    public enum PaymentType
    {
        IAP,
        UnlockMachine,
        Dos,
        ExtraRounds,
        BuyXPMultiplier,
        SbrAdditionRespin,
        BonusPurchase,
        DepositBox
    }
}
