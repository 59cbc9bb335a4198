/*
 * Popup with a bool result. After base initialization, it hooks its send button to close with true
 * and writes the count 10 into two text objects found with BFSearch.
 */
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using TextSceneObject = Evtero.Scene.TextSceneObject;

namespace BrivaRix.Common.Screens.Popups
{
	public class IsSharingFreeSpinsPopup : Popup<bool>
	{
		public IsSharingFreeSpinsPopup (IContentManager sharedContentManager) 
			: base (sharedContentManager, "sceneIsSharingFreeSpins.object")
		{
		}

		protected override void InitializeComponents ()
		{
			base.InitializeComponents ();
			_sceneObject.BFSearch<Button> ("SendBtn").Clicked += () => DoClose (true);

			var line1 = _sceneObject.BFSearch<TextSceneObject> ("line1");
			var freeSpins = _sceneObject.BFSearch<TextSceneObject> ("freeSpins");

			// line1's scene text is used as the format string, so a {0} in it becomes 10.
			// Unmatched braces would make string.Format throw a FormatException.
			line1.Text = string.Format (line1.Text, 10);
			freeSpins.Text = 10.ToString ();
		}
	}
}
