/*
 * Generic message popup in which every button of the scene closes it with true, while the
 * dedicated close button closes it with false. The two subclasses only point it at other scene
 * files.
 */
namespace BrivaRix.Common.Screens.Popups {
	using System.Collections.Generic;
	using Evtero;
	using Evtero.Content;
	using Evtero.SceneV2.Widgets;

	public class UniversalSimplePopup : Popup<bool> {
		public UniversalSimplePopup(IContentManager sharedContentManager)
			: this(sharedContentManager, "Generic_messages_universal.object")
		{}

		protected UniversalSimplePopup(IContentManager sharedContentManager, string pathToScene)
			: base(sharedContentManager, pathToScene) {}

		protected override void OnInitialized() {
			base.OnInitialized();

			// Gathers every Button in the scene, so buttons added in the scene file need no code.
			var btnList = _sceneObject.FindByType<Button>();

			// A null list leaves the popup with no action buttons wired.
			if (btnList == null) {
				return;
			}

			// The close button is removed first, so it keeps its false result and does not also
			// get the true handler.
			if (_closePopupButton != null) {
				btnList.Remove(_closePopupButton);
			}

			btnList.ForEach(btn => btn.Clicked += () => DoClose(true));
		}

		protected override void OnClosePopupCliked()
		{
			DoClose(false);
		}
	}

	public class GetMorePopup : UniversalSimplePopup {
		public GetMorePopup(IContentManager sharedContentManager)
			: base(sharedContentManager, "sceneDailyBonusPopup.object")
		{}
	}

	public class JoinYourFriendsPopup : UniversalSimplePopup {
		public JoinYourFriendsPopup(IContentManager sharedContentManager)
			: base(sharedContentManager, "sceneJoinYourFriends.object") {}
	}
}
