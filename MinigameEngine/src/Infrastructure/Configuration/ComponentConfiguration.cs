using MinigameEngine.Infrastructure.Enums;

namespace MinigameEngine.Infrastructure.Configuration
{
	/// <summary>
	/// One component of a round in config.xml: its kind and the scene element (by dotted id) that
	/// holds its buttons or touchable objects.
	/// </summary>
	public class ComponentConfiguration
	{
		public string Name { get; set; }

		public ComponentType Type { get; set; }

		public BehaviourType Behaviour { get; set; }

		public string ElementId { get; set; }
	}
}
