/*
 * Shared constants for the Slot83 game: icon indexes, the index of the animated icon that gets
 * extra clips, the clip names registered on it, two string ids, and the indexes in
 * FLY_ITEM_INDEXES.
 */
namespace Plugin.Common.Slot.Slot.Slot83
{

    internal class MagicShowConstats
    {
        public const int SCATTER_ICON_INDEX = 1;
        public const int REEL_SPECIFIC_INDEX = 2;
        public const int CLONING_ICON_INDEX = 3;
        /// <summary>
        /// Index into the icon model's animated icons; MagicShowIconModel attaches the pattern
        /// clips below to this entry.
        /// </summary>
        public const int CLONING_MAN_ANIMATION_INDEX = 15;
        public const string TWINK_PATTERN = "twink";
        public const string DROP0_PATTERN = "drop_0";
        public const string DROP1_PATTERN = "drop_2";
        public const string FINAL_ANIM_PATTERN = "final_anim";
        public const string DEFAULT_PATTERN = "default";
        public const string STATIC_PATTERN = "static_anim";
        public const string SHOW_PATTERN = "show";
        public const string ON_PATTERN = "on";
        public const string OFF_PATTERN = "off";
        public const string START_SLOT_ID = "startSlot";
        public const string APPLAUSE_ID = "applause";

        public static readonly int[] FLY_ITEM_INDEXES = {6, 7, 8};
    }
}
