/*
 * Shares scene constants: minus one marks an empty icon, plus an animation name and a root
 * identifier.
 */
namespace Plugin.Common.Slot.Slot
{
    static class SlotSceneConstants
    {
        public const int EmptyIconId = -1;

        public const string RepeatedAnimName = "repeated";

        public const string SlotSceneRootId = "SlotSceneRootId";
    }
}
