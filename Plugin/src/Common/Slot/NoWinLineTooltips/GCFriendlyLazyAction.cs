/*
 * Wraps an interval action that a factory builds on each Begin, and drops the inner action once it
 * finishes. Each run therefore starts from a freshly built action, and no inner action is held
 * between runs.
 */
using System;
using Evtero.Actions;

namespace Plugin.Common.Slot.NoWinLineTooltips
{
	public class GCFriendlyLazyAction : AbstractIntervalAction
	{
		private readonly Func<AbstractIntervalAction> _actionFactory;

		public GCFriendlyLazyAction(Func<AbstractIntervalAction> actionFactory)
		{
			_actionFactory = actionFactory;
			_finished = false;
		}

		public override void Begin()
		{
			base.Begin();
			_finished = false;
			_action = _actionFactory();
			_action.Begin();
		}

		public override void End()
		{
			if (_action != null)
			{
				_action.End();
			}

			_finished = true;
			base.End();
		}

		protected override void Update(float elapsedtime, float lastupdatetime)
		{
			_action.Step(lastupdatetime);

			if (Finished())
			{
				_action = null;
				_finished = true;
			}
		}

		protected override bool Finished()
		{
			// While an inner action exists, its completion decides; after it has been dropped, the
			// stored flag decides.
			if (_action != null)
				return _action.IsDone;
			return _finished;
		}

		private AbstractIntervalAction _action;
		private bool _finished;
	}
}
