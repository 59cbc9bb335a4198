namespace Plugin
{
	/// <summary>
	/// Names a game's content package after its sub-game id, as the slot resource convention does.
	/// </summary>
	public static class PluginExtensions
	{
		public static string GetPackageName(this IPlugin plugin)
		{
			return "game" + plugin.SubGameId;
		}

		/// <summary>
		/// The package shared by a game's slot and bonus parts.
		/// </summary>
		public static string GetGameCommonPacakgeName(this IPlugin plugin)
		{
			return plugin.GetPackageName() + "_common";
		}
	}
}
