/*
 * Paytable naming: an int start page index alongside string names for the path, the buttons, the
 * page object and the page states.
 */
namespace Plugin.Common.NameConventions
{
    public interface IPaytableNameConvention
    {
        int StartPageIndex { get; }
        string Path { get; }
        string BackToGameButton { get; }
        string NextButton { get; }
        string BackButton { get; }
        string PageObject { get; }
        string PageStates { get; }
    }
}
