/*
 * Names kinds of configuration section, including the machine, scatter, paytable and FreespeenMap
 * maps, plus bonus.
 */
namespace Plugin.Windows.Plugins.Plugin
{
	public enum ConfigurationSectionType
	{
		MachineMap,
		ScatterMap,
		FreespeenMap,
		PaytableMap,
		Bonus
	}
}
