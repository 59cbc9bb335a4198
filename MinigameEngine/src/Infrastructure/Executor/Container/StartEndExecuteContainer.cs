/*
 * Reads the start value, end value and speed used by range-based actions. Start and end stay as
 * expression text for subclasses to evaluate per message.
 */
using MinigameEngine.Infrastructure.Executor.Extensions;
using Evtero;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	public abstract class StartEndExecuteContainer : ActionExecuteContainer
	{
		private const string StartValueAttribute = "startValue";
		private const string EndValueAttribute = "endValue";
		private const string SpeedAttribute = "speed";

		private const double DefaultSpeed = 1.0;

		public string StartValue;
		public string EndValue;
		protected double Speed;

		protected StartEndExecuteContainer(ExecuteType type)
			: base(type)
		{
		}

		public override void Load(XmlNode element)
		{
			base.Load(element);
			StartValue = element.GetAttributeAsString(StartValueAttribute);
			EndValue = element.GetAttributeAsString(EndValueAttribute);
			// DefaultSpeed 1.0 is passed as the fallback value.
			Speed = element.GetAttributeAsDouble(SpeedAttribute, DefaultSpeed);
		}
	}
}
