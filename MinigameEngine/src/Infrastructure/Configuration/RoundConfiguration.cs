using System.Collections.Generic;
using Evtero;
using MinigameEngine.Infrastructure.Enums;

namespace MinigameEngine.Infrastructure.Configuration
{
	/// <summary>
	/// One round as config.xml describes it: its name, kind, scene file and the script steps
	/// (the execute section) its messages run, and its components.
	/// </summary>
	public class RoundConfiguration
	{
		public RoundConfiguration()
		{
			Components = new List<ComponentConfiguration>();
		}

		public string Name { get; set; }

		public RoundType Type { get; set; }

		public string Scene { get; set; }

		public double DimPercent { get; set; }

		public SceneAlign SceneAlign { get; set; }

		public RoundReturn Returns { get; set; }

		public List<ComponentConfiguration> Components { get; set; }

		public XmlNode ExecuteSection { get; set; }
	}
}
