/*
 * Makes the two placeholder objects in the slot scene touchable, each over its full model size.
 */
namespace Plugin.Common.Slot.Components
{
	using Evtero;
	using Evtero.Scene;

	/// <summary>
	/// Crutch to prepare touch area creation used on mobile.
	/// </summary>
	internal class RhombusSlotTouchHookComponent : SlotComponent
	{
		private const string PLACEHOLDERS_PATTERN = "holder0";
		private const int PLACEHOLDERS_COUNT = 2;

		private SceneObject _slotScene;

		public override void Load(Slot.LoadContext context)
		{
			_slotScene = context.Scene;
		}

		public override void Initialize()
		{
			// Looks up holder01 and holder02; both must exist, because the search result is used
			// without a null check.
			for (int i = 1; i < PLACEHOLDERS_COUNT + 1; ++i)
			{
				SceneObject placeHolder = _slotScene.BFSearch<SceneObject>(PLACEHOLDERS_PATTERN + i);

				placeHolder.TouchableArea = new Rectangle(0, 0, placeHolder.Model.Size.Width, placeHolder.Model.Size.Height);
				placeHolder.IsTouchable = true;
			}
		}
	}
}
