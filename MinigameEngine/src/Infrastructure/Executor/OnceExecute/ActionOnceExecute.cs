/*
 * Wraps one action as a step executor. An ActionActivator drives it on the scene's game, and only
 * an initial executor listens for the action's end to raise Done.
 */
using Evtero.Actions;
using Evtero.Scene;

namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// Runs one action on the scene's frame pulse; done when the action is.
	/// </summary>
	public class ActionOnceExecute : BaseOnceExecute
	{
		private readonly AbstractAction _action;
		private readonly ActionActivator _activator;

		public ActionOnceExecute(AbstractAction action, SceneObject scene, bool isInitial)
			: base(isInitial)
		{
			_action = action;
			_activator = new ActionActivator(scene.Game, action);
		}

		public override void Start()
		{
			if (IsInitial)
			{
				// Removing first keeps a repeated Start from adding the handler twice, which would
				// raise Done twice for one end.
				_action.Done -= ActionDone;
				_action.Done += ActionDone;
			}
			_activator.Start();
		}

		public override void Dispose()
		{
			_action.Done -= ActionDone;
			_activator.End();
		}

		private void ActionDone()
		{
			_action.Done -= ActionDone;
			RaiseDoneEvent();
		}
	}
}
