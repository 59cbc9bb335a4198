/*
 * Composite format templates for per-engine holder names; formatting SlotStartTemplate with 1
 * yields slot_start_1.
 */
namespace Plugin.Common.Slot.MultiEngine
{
	internal static class MultiEngineConstants
	{
		public const string SlotStartTemplate = "slot_start_{0}";
		public const string SlotEndTemplate = "slot_end_{0}";
		public const string IconsHolderTemplate = "icons_holder_{0}";
		public const string AnimIconsHolderTemplate = "anim_icons_holder_{0}";
	}
}
