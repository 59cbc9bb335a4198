/*
 * Base for script entries that run a timed action: Load reads the element's shared data and then
 * its duration, and CreateActionExecutor wraps an action with this entry's initial flag.
 */
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using MinigameEngine.Infrastructure.Executor.OnceExecute;

namespace MinigameEngine.Infrastructure.Executor.Container
{
	/// <summary>
	/// An entry that runs a timed action; the duration attribute is in milliseconds.
	/// </summary>
	public abstract class ActionExecuteContainer : ElementExecuteContainer
	{
		private const string DurationAttribute = "duration";

		protected double ActionDuration;

		protected ActionExecuteContainer(ExecuteType type)
			: base(type)
		{
		}

		public override void Load(XmlNode element)
		{
			base.Load(element);
			ActionDuration = element.GetAttributeAsDouble(DurationAttribute, 0);
		}

		protected IOnceExecute CreateActionExecutor(AbstractAction action, SceneObject scene)
		{
			// Passing IsInitial makes the step wait for this action only when this entry is the
			// step's first.
			return new ActionOnceExecute(action, scene, IsInitial);
		}
	}
}
