namespace Slots.Flash
{
	/// <summary>
	/// Where a popup's scene comes from and how its close control behaves.
	/// </summary>
	public class PopupConfig
	{
		public PopupConfig(string package, string sceneName, string closeButtonId, string scene20, bool hideCloseButton)
		{
			Package = package;
			SceneName = sceneName;
			CloseButtonId = closeButtonId;
			bool isV2Scene;
			// The plugin configuration gives "scene2.0" as text; a missing or unreadable value means
			// the older scene format.
			IsV2Scene = bool.TryParse(scene20, out isV2Scene) && isV2Scene;
			HideCloseButton = hideCloseButton;
		}

		public string Package { get; private set; }

		public string SceneName { get; private set; }

		public string CloseButtonId { get; private set; }

		public bool IsV2Scene { get; private set; }

		/// <summary>
		/// The close control starts hidden and untouchable; the popup may show it itself.
		/// </summary>
		public bool HideCloseButton { get; private set; }
	}
}
