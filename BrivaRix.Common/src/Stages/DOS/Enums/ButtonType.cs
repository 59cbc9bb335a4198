/*
 * DOS button identifiers; red and black each have a normal and a long variant.
 */
namespace BrivaRix.Common.Stages.DOS.Enums
{
    public enum ButtonType
    {
        RedButton,
        BlackButton,
        RedButton_Long,
        BlackButton_Long,
        CashOut,
        UndoButton,
        CloseButton,
        Collect,
        Start,
        BuyBackButton
    }
}
