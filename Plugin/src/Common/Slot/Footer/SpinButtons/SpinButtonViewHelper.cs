using Evtero.Scene;
using Evtero.SceneV2.Widgets;

namespace Plugin.Common.Slot.Footer.SpinButtons
{
	public static class SpinButtonViewHelper
	{
		private const string SPIN_BUTTON_ID = "spin_button";

		/// <summary>
		/// Null when the scene holds no spin button.
		/// </summary>
		public static Button FindSpinButton(SceneObject scene)
		{
			return scene.FindById<Button>(SPIN_BUTTON_ID);
		}

		/// <summary>
		/// Null when the scene holds no spin button.
		/// </summary>
		public static SpinButtonView CreateSpinButtonView(SceneObject scene)
		{
			var button = FindSpinButton(scene);
			return button == null ? null : new SpinButtonView(button);
		}
	}
}
