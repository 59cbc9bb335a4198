/*
 * Central exception reporting: both entry points flush logs, drop ignorable exceptions, report to
 * analytics when available, break into an attached debugger, then call an overridable hook for
 * subclasses.
 */
using System.Diagnostics;
using Slots.Common.Analytics;
using Slots.Common.Exceptions;
using Slots.Common.Helpers;
using XLog;

namespace BrivaRix.Common
{
	public class ExceptionHandlerBase
	{
		public void HandleException(System.Exception exception)
		{
			// Logs are flushed before the ignore check, so even ignored exceptions flush them.
			LogManager.Default.Flush();

			if (CanIgnore(exception))
			{
				return;
			}

			ExceptionHelper.GetExceptionDescription(exception);

			if (Analytics.Instance != null)
			{
				Analytics.Instance.ExceptionOccured(exception);
			}

			if (Debugger.IsAttached)
			{
				Debugger.Break();
			}

			OnException(exception);
		}

		/// <summary>
		/// Same sequence as HandleException but without ExceptionHelper.GetExceptionDescription.
		/// </summary>
		public void HandleUnobservedException(System.Exception exception)
		{
			LogManager.Default.Flush();

			if (CanIgnore(exception))
			{
				return;
			}

			if (Analytics.Instance != null)
			{
				Analytics.Instance.ExceptionOccured(exception);
			}

			if (Debugger.IsAttached)
			{
				Debugger.Break();
			}

			OnUnobservedException(exception);
		}

		protected virtual void OnException(System.Exception exception)
		{
		}

		protected virtual void OnUnobservedException(System.Exception exception)
		{
		}

		private bool CanIgnore(System.Exception ex)
		{
			// GameDisposedException is the only type ignored.
			if(ex is GameDisposedException)
			{
				return true;
			}

			return false;
		}
	}
}
