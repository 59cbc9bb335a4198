using System.Collections.Generic;

namespace MinigameEngine.Infrastructure.Configuration
{
	/// <summary>
	/// A mini-game's rounds, in the order config.xml lists them.
	/// </summary>
	public class MiniGameConfiguration
	{
		public MiniGameConfiguration()
		{
			Rounds = new List<RoundConfiguration>();
		}

		public List<RoundConfiguration> Rounds { get; private set; }
	}
}
