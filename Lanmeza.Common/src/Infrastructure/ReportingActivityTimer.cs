/*
 * Repeats an action at a fixed interval. Start runs the action at once if IsActive is set, waits
 * the period, then calls itself again unless Stop cancelled the wait; ReStart ends any earlier
 * loop first.
 */
using System;
using System.Threading.Tasks;

namespace Lanmeza.Common.Infrastructure
{
	internal class ReportingActivityTimer : ActivityTimer
	{
		public bool IsActive = true;

		public ReportingActivityTimer(double minutes) : base(minutes)
		{
		}

		public void ReStart(Action action)
		{
			Stop();
			Start(action);
		}

		public async void Start(Action action)
		{
			try
			{
				if (IsActive)
				{
					action.Invoke();
				}
				await Task.Delay(_reportingTime, _cancellationTokenSource.Token);
				if (!_cancellationTokenSource.IsCancellationRequested)
				{
					Start(action);
				}
			}
			catch (OperationCanceledException)
			{
			}
		}
	}
}
