/*
 * Names the plugin events for machine loading, closing, spin counting and load timing.
 */
namespace Plugin.Common.EventStreaming
{
	public enum PluginsEventNames
	{
        MACHINE_START_LOAD,
        MACHINE_CLOSED,
		SPIN_COUNT,
        MACHINE_LOADED,
        TIME_MACHINE_LOAD_EXPIRED,
        TIME_TRACKING_LOADING_ERROR
	}
}
