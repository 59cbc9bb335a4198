/*
 * Base for interval timers. It holds a period given in minutes and a cancellation source; Stop
 * cancels the current source and installs a fresh one so the timer can start again.
 */
using System;
using System.Threading;

namespace Lanmeza.Common.Infrastructure
{
	internal class ActivityTimer
	{
		protected TimeSpan _reportingTime;

		protected CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

		public ActivityTimer(double minutes)
		{
			_reportingTime = TimeSpan.FromMinutes(minutes);
		}

		public virtual void Stop()
		{
			_cancellationTokenSource.Cancel();
			_cancellationTokenSource = new CancellationTokenSource();
		}
	}
}
