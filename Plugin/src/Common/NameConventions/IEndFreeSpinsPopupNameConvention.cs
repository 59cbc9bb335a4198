/*
 * Names of the objects on the end of free spins popup: back button, lose, win and total texts,
 * page object and share checkbox.
 */
namespace Plugin.Common.NameConventions
{
    public interface IEndFreeSpinsPopupNameConvention
    {
        string BackToGameButton { get; }
        string SpinsLoseText { get; }
        string SpinsWinText { get; }
        string TotalWinText { get; }
        string PageObject { get; }
        string ShareCheckBox { get; }
    }
}
