/*
 * Fixed names for the Sm paytable popup: the scene path, its navigation buttons and the pages
 * object.
 */
namespace Plugin.Common.NameConventions.Renvatra
{
	public class SmPaytableNameConvention : IPaytableNameConvention
	{
		public int StartPageIndex
		{
			get { return 0; }
		}

		public string Path
		{
			get { return "slot/popups/paytable/scene.object"; }
		}

		public string BackToGameButton
		{
			get { return "back_to_game"; }
		}

		public string NextButton
		{
			get { return "next"; }
		}

		public string BackButton
		{
			get { return "back"; }
		}

		public string PageObject
		{
			get { return "pages"; }
		}

		public string PageStates
		{
			// A composite format string with one placeholder, so string.Format with 2 yields
			// page_2.
			get { return "page_{0}"; }
		}
	}
}
