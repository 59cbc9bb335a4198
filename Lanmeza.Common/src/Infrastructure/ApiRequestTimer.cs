/*
 * One-shot cooldown flag: Start keeps IsWait set for the configured period, and the request
 * manager serves cached data while it is set.
 */
using System;
using System.Threading.Tasks;

namespace Lanmeza.Common.Infrastructure
{
	internal class ApiRequestTimer : ActivityTimer
	{
		public bool IsWait { get; private set; }

		public ApiRequestTimer(double minutes) : base(minutes)
		{
		}

		public async void Start()
		{
			try
			{
				IsWait = true;
				await Task.Delay(_reportingTime);
				IsWait = false;
			}
			catch (OperationCanceledException)
			{
			}
		}

		public override void Stop()
		{
			IsWait = false;
			base.Stop();
		}
	}
}
