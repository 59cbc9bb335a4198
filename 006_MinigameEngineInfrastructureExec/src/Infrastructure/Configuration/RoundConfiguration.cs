using Evtero;
using MinigameEngine.Infrastructure.Enums;

namespace MinigameEngine.Infrastructure.Configuration
{
	/// <summary>
	/// One round as config.xml describes it: its name, kind, scene file and the script steps
	/// (the execute section) its messages run.
	/// </summary>
	public class RoundConfiguration
	{
		public string Name { get; set; }

		public RoundType Type { get; set; }

		public string Scene { get; set; }

		public double DimPercent { get; set; }

		public XmlNode ExecuteSection { get; set; }
	}
}
