/*
 * Static access point for dev tools; Instance stays null until Initialize runs.
 */
namespace BrivaRix.Common.DeveloperTools
{
	public static class Dev
	{
		private static IGameDevTools _devTools;

		public static void Initialize(IGameDevTools devTools)
		{
			_devTools = devTools;
		}

		
		public static IGameDevTools Instance
		{
			get { return _devTools; }
		}
	}
}
