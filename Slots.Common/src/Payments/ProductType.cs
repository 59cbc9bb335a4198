/*
 * Products for sale; PaymentServiceOps builds the store product name from the lowercased member
 * name.
 */
namespace Slots.Common.Payments
{
    public enum ProductType
    {
        Coins,
        Dos,
        DoubleXp,
        PersonalOffer,
        ReplayBonusGame,
        BuyMachine,
        ExtraRounds,
        XPMult,
        SuperBonusRespin,
        UnlockMachine,
        SpecialBonus,
        DoS,
        Payment
    }
}
