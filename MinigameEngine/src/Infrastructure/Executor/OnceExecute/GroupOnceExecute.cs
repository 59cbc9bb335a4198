using System;
using System.Collections.Generic;
using System.Linq;

namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// Starts several executors together and is done when all (or the first) of them are.
	/// </summary>
	public class GroupOnceExecute : BaseOnceExecute
	{
		private readonly List<IOnceExecute> _executors;
		private readonly GroupWaitType _waitType;
		private readonly HashSet<IOnceExecute> _pending = new HashSet<IOnceExecute>();
		private bool _done;

		public GroupOnceExecute(List<IOnceExecute> executors, bool isInitial, GroupWaitType waitType)
			: base(isInitial)
		{
			_executors = executors;
			_waitType = waitType;
		}

		public override void Start()
		{
			_done = false;
			_pending.Clear();
			// Only initial executors report their end; with none, the group is done once all started.
			var awaited = _executors.Where(x => x.IsInitial).ToList();
			foreach (var executor in awaited)
			{
				_pending.Add(executor);
				executor.Done += OnExecutorDone;
			}
			foreach (var executor in _executors.ToList())
			{
				executor.Start();
			}
			if (!awaited.Any() && !_done)
			{
				_done = true;
				RaiseDoneEvent();
			}
		}

		public override void Dispose()
		{
			foreach (var executor in _executors)
			{
				executor.Done -= OnExecutorDone;
				executor.Dispose();
			}
			_pending.Clear();
		}

		private void OnExecutorDone(object sender, EventArgs e)
		{
			var executor = (IOnceExecute)sender;
			executor.Done -= OnExecutorDone;
			_pending.Remove(executor);
			if (_done || (_waitType == GroupWaitType.All && _pending.Count > 0))
			{
				return;
			}
			_done = true;
			RaiseDoneEvent();
		}
	}
}
