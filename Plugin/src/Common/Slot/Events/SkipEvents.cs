/*
 * Data-free marker events for the skip feature being enabled, disabled or triggered.
 */
namespace Plugin.Common.Slot.Events
{
    public class SkipEvents
    {
        public class Enabled
        {
        }

        public class Disabled
        {
        }

        public class Triggered
        {
        }
    }
}
