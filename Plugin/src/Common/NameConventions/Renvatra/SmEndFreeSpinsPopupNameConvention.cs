/*
 * Supplies fixed object names for the end-of-free-spins popup in the Sm family. Each getter
 * returns a constant string, so every instance gives identical names.
 */
namespace Plugin.Common.NameConventions.Renvatra
{
	public class SmEndFreeSpinsPopupNameConvention : IEndFreeSpinsPopupNameConvention
	{
		public string BackToGameButton
		{
			get { return "back_to_game"; }
		}

		public string SpinsLoseText
		{
			get { return "spins_lose_text"; }
		}

		public string SpinsWinText
		{
			get { return "spins_win_text"; }
		}

		public string TotalWinText
		{
			get { return "total_win_text"; }
		}

		public string PageObject
		{
			get { return "pages"; }
		}

		public string ShareCheckBox
		{
			get { return "NaN"; }
		}
	}
}
