/*
 * Paytable names for one skin: scene path, navigation buttons and page object, with pages starting
 * at index 1.
 */
namespace Plugin.Common.NameConventions.ValvoRix
{
    public class CcPaytableNameConvention : IPaytableNameConvention
    {
        public int StartPageIndex { get { return 1; } }

        public string Path { get { return "slot/paytable/scene.object"; } }

        public string BackToGameButton { get { return "backtogame_button"; } }

        public string NextButton { get { return "next_button"; } }

        public string BackButton { get { return "back_button"; } }

        public string PageObject { get { return "page"; } }

        /// <summary>
        /// A format template for page state names with one placeholder, e.g. 1 gives "page1".
        /// </summary>
        public string PageStates { get { return "page{0}"; } }
    }
}
