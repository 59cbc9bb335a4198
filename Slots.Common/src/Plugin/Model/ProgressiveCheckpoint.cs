/*
 * A win type and its value, both kept as strings, as listed in ProgressiveState.
 */
namespace Slots.Common.Plugin.Model
{
    public class ProgressiveCheckpoint
    {
        public string winType { get; set; }
        public string value { get; set; }
    }
}
