namespace BrivaRix.Common.Screens.Popups.Contests
{
    /// <summary>
    /// The default (both false) means the popup was closed.
    /// </summary>
    public class ContestFinishedWinPopupResult
    {
        public bool PlayNewContest { get; set; }

        public bool Share { get; set; }
    }
}
