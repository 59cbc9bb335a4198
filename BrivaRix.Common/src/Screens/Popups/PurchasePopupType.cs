/*
 * Purchase popup kinds; DosUndo is zero, the default value.
 */
namespace BrivaRix.Common.Screens.Popups
{
    public enum PurchasePopupType
    {
        DosUndo,
        DosBuyBack,
        Coins,
    }
}
