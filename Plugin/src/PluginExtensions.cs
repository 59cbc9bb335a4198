using Evtero.Content;
using Evtero.Scene;
using Evtero.Scene.Resource;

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

		/// <summary>
		/// On a tablet screen a bonus game gets a border over the footer strip below its scene,
		/// built from the game's common package; elsewhere none. Returns the content manager the
		/// border loads from, which the caller disposes, or null when no border was added.
		/// </summary>
		public static IContentManager AddIPadFooterBorder(this IPlugin plugin)
		{
			if (!Utils.IsIPad || plugin.Scene == null)
			{
				return null;
			}
			var game = plugin.Scene.Game;
			var contentManager = CompositeContentManager.Build(game, plugin.Scene.ContentManager, plugin.GetGameCommonPacakgeName());
			var border = new SceneBuilder().BuildScene(game, contentManager, contentManager.Load<SceneResource>("footer_border.object"));
			plugin.Scene.AddChild(border);
			return contentManager;
		}
	}
}
