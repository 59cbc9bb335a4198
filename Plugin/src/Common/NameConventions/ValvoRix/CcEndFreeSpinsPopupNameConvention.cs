/*
 * Object names for one skin's end-of-free-spins popup: back button, win, lose and total texts,
 * page object and share checkbox.
 */
namespace Plugin.Common.NameConventions.ValvoRix
{
    public class CcEndFreeSpinsPopupNameConvention : IEndFreeSpinsPopupNameConvention
    {
        public string BackToGameButton { get { return "back_button"; } }

        public string SpinsLoseText { get { return "spinsLose_text"; } }

        public string SpinsWinText { get { return "spinsWin_text"; } }

        public string TotalWinText { get { return "totalwin_text"; } }

        public string PageObject { get { return "page";} }

        public string ShareCheckBox { get { return "share_checkbox"; } }
    }
}
