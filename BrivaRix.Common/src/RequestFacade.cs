using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups;
using ApiCommunication.Network;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.EventStreaming.Events;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.DeviceInfo;
using Slots.Common.Exceptions;
using Slots.Common.Network;
using BrivaRix.Common.Stages;
using Core;
using Core.Network;
using BrivaRix.Common.Stages.Plugin;

namespace BrivaRix.Common
{
	public class RequestFacade : RequestFacadeBase
	{
		private readonly IScreenFactory _screenFactory;
		private readonly IStageManager _stageManager;

		private readonly RequestManager _requestManager;
		private readonly UserSettings _userSettings;
		private readonly MaintenanceChecker _maintenanceChecker;
		private readonly INetworkConnectionManager _networkConnectionManager;
		/// <summary>
		/// Shared across every call on this instance: true means the next non-WiFi no-response
		/// failure is retried silently, false means it shows the something-went-wrong popup. Retry
		/// flips it after each such failure and any successful call resets it to true, so failures
		/// alternate silent, popup, silent, popup.
		/// </summary>
		private bool _silentReconnect = true;

		public RequestFacade(IStageManager stageManager, IScreenFactory screenFactory,
			RequestManager requestManager, UserSettings userSettings, MaintenanceChecker maintenanceChecker,
			INetworkConnectionManager networkConnectionManager)
		{
			_stageManager = stageManager;
			_requestManager = requestManager;
			_userSettings = userSettings;
			_maintenanceChecker = maintenanceChecker;
			_networkConnectionManager = networkConnectionManager;
			_screenFactory = screenFactory;
		}

		/// <summary>
		/// Awaits the task until it completes without one of the five handled exceptions; any other
		/// exception propagates. With allowCancelRepeating false, Retry gets alwaysRetry true, so
		/// dismissing a connection popup loops again instead of throwing RetryingCanceledException.
		/// </summary>
		public virtual async Task<T> CallAndRepeatWhileFails<T>(Func<Task<T>> task, IViewContext viewContext,
			CancellationToken cancelToken = default(CancellationToken), bool allowCancelRepeating = true,
			bool useSilentReconnect = true)
		{
			bool success = false;
			T result = default(T);

			while (!success)
			{
				Func<Task> recoveryFlow = null;
				
				try
				{
					result = await task();
					// Cancellation is checked after the task completes, so a result that arrives
					// after cancellation is dropped and OperationCanceledException propagates.
					cancelToken.ThrowIfCancellationRequested();

					success = _silentReconnect = true;
				}
				catch (SessionLostException ex)
				{
					recoveryFlow = () => SessionReconnect(viewContext, ex.ErrorCode, ex.IsCritical,
						false);
				}
				catch (NoResponseException)
				{
					recoveryFlow = () => Retry(viewContext, true,
						_networkConnectionManager.ConnectionType == NetworkConnection.WiFi,
						!allowCancelRepeating, useSilentReconnect);
				}
				catch (SocialNetworkNoInternetException)
				{
					recoveryFlow = () => Retry(viewContext, true, true, !allowCancelRepeating, useSilentReconnect);
				}
				catch (MaintenanceModeException)
				{
					recoveryFlow = () => Maintenance(viewContext);
				}
				catch (AccountRestoredOnAnotherDeviceException)
				{
					recoveryFlow = () => NotifyAboutAccountRestoration(viewContext);
				}

				// Recovery flows either return, which restarts the loop, or throw
				// (ReconnectInAppException, RetryingCanceledException), which ends the call.
				if (recoveryFlow != null)
				{
					cancelToken.ThrowIfCancellationRequested();
					await recoveryFlow();
				}

				recoveryFlow = null;
			}

			return result;
		}

		/// <summary>
		/// Returns a SafeCallResult with Success true on the first successful attempt. Connection
		/// failures set failed, so after one Retry the loop ends and returns with Success left
		/// unset. Session, maintenance and restoration cases leave failed false and try the task
		/// again.
		/// </summary>
		public virtual async Task<SafeCallResult<T>> SafeCall<T>(Func<Task<T>> task, IViewContext viewContext,
			CancellationToken cancelToken = default(CancellationToken), bool reconnectHack = false,
			bool useSilentReconnect = true)
		{
			SafeCallResult<T> result = new SafeCallResult<T>();
			bool failed = false;
			
			do
			{
				Func<Task> recoveryFlow;
				
				try
				{
					result.Result = await task();
					cancelToken.ThrowIfCancellationRequested();

					_silentReconnect = result.Success = true;
					return result;
				}
				catch (SessionLostException ex)
				{
					recoveryFlow = () => SessionReconnect(viewContext, ex.ErrorCode, ex.IsCritical, reconnectHack);
				}
				catch (NoResponseException)
				{
					// canRetry and alwaysRetry are false here, so a popup answered with false ends
					// the call with RetryingCanceledException instead of returning an unsuccessful
					// result.
					recoveryFlow = () => Retry(viewContext, false,
						_networkConnectionManager.ConnectionType == NetworkConnection.WiFi,
						false, useSilentReconnect);
					failed = true;
				}
				catch (SocialNetworkNoInternetException)
				{
					recoveryFlow = () => Retry(viewContext, false, true, false, useSilentReconnect);
					failed = true;
				}
				catch (MaintenanceModeException)
				{
					recoveryFlow = () => Maintenance(viewContext);
				}
				catch (AccountRestoredOnAnotherDeviceException)
				{
					recoveryFlow = () => NotifyAboutAccountRestoration(viewContext);
				}
				
				cancelToken.ThrowIfCancellationRequested();
				// recoveryFlow is always assigned here, because exceptions other than the five
				// handled ones leave the method before this line.
				await recoveryFlow();
			}
			while (!failed);

			return result;
		}

		/// <summary>
		/// Batch variant: starts all factories together and fails the whole batch if any task
		/// fails, then reruns every factory on the next attempt.
		/// </summary>
		public async Task<List<object>> CallAndRepeatWhileFails(List<Func<Task<object>>> tasks,
			IViewContext viewContext, CancellationToken cancelToken = default(CancellationToken),
			bool allowCancelRepeating = true, bool useSilentReconnect = true)
		{
			bool success = false;
			List<object> result = null;

			while (!success)
			{
				// A fresh list per attempt keeps a failed attempt from leaving partial results
				// behind.
				result = new List<object>();
				Func<Task> recoveryFlow = null;
				
				try
				{
					var taskList = tasks.Select(f => f()).ToList();
					// Called after every factory has been invoked and before the tasks are
					// awaited.
					_requestManager.ForceMakeRequests();
					// Awaiting WhenAll rethrows the first faulted task's exception, which selects
					// the recovery flow below.
					var awaitedTasks = await Task.WhenAll(taskList);
					
					cancelToken.ThrowIfCancellationRequested();

					result.AddRange(awaitedTasks);
					success = _silentReconnect = true;
				}
				catch (SessionLostException ex)
				{
					recoveryFlow = () => SessionReconnect(viewContext, ex.ErrorCode, ex.IsCritical, false);
				}
				catch (NoResponseException)
				{
					recoveryFlow = () => Retry(viewContext, true,
						_networkConnectionManager.ConnectionType == NetworkConnection.WiFi,
						!allowCancelRepeating, useSilentReconnect);
				}
				catch (SocialNetworkNoInternetException)
				{
					recoveryFlow = () => Retry(viewContext, true, true, !allowCancelRepeating, useSilentReconnect);
				}
				catch (MaintenanceModeException)
				{
					recoveryFlow = () => Maintenance(viewContext);
				}
				catch (AccountRestoredOnAnotherDeviceException)
				{
					recoveryFlow = () => NotifyAboutAccountRestoration(viewContext);
				}

				if (recoveryFlow != null)
				{
					cancelToken.ThrowIfCancellationRequested();
					await recoveryFlow();
				}
				
				recoveryFlow = null;
			}

			return result;
		}

		/// <summary>
		/// Swallowing cancellation of the popup makes the caller retry the task instead of
		/// reconnecting.
		/// </summary>
		private async Task NotifyAboutAccountRestoration(IViewContext viewContext)
		{
			try
			{
				_userSettings.AccountWasRestored = false;
				// A new authentication GUID is stored before the game is reloaded.
				_userSettings.AuthenticationGuid = Guid.NewGuid().ToString();
				await viewContext.ShowModal(await _screenFactory.AccountRestoredOnAnotherDevicePopup());
				Reconnect();
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Keeps reshowing the maintenance popup while the checker still reports maintenance, then
		/// returns so the caller retries the task.
		/// </summary>
		private async Task Maintenance(IViewContext viewContext)
		{
			try
			{
				bool shouldRetry = true;
				while (shouldRetry)
				{
					await viewContext.ShowModal(await _screenFactory.MaintenanceModePopup());
					shouldRetry = await _maintenanceChecker.CheckMaintenanceModeAsync();
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Throws RetryingCanceledException when the popup result is false and alwaysRetry is
		/// false; otherwise returns so the caller repeats the task.
		/// </summary>
		private async Task Retry(IViewContext viewContext, bool canRetry, bool noInternet = true,
			bool alwaysRetry = false, bool useSilentReconnect = true)
		{
			bool result = true;
			
			try
			{
				// Callers pass true when the connection type is WiFi or for
				// SocialNetworkNoInternetException; that case always shows the no-internet popup
				// and leaves _silentReconnect unchanged.
				if (noInternet)
				{
					result = await viewContext.ShowModal(await _screenFactory.NoInternetConnectionPopup(canRetry));
				}
				else
				{
					// Example: with useSilentReconnect true and the field true, the first failure
					// posts SilentLoginEvent and flips the field to false; the next failure shows
					// the popup and flips it back to true. With useSilentReconnect false, the
					// popup is shown every time.
					_silentReconnect = useSilentReconnect && _silentReconnect;
					if (!_silentReconnect)
					{
						result = (await viewContext.ShowModal(await _screenFactory.SomethingWentWrong())) ==
						         ReconnectPopupResult.Reconnect;
						
						EventStream.PostEvent(new ReconnectionEvent(EventStream.ElapsedTime,
									EventStream.UnixTimeNowString));						
					}
					else
					{
						EventStream.PostEvent(new SilentLoginEvent(EventStream.ElapsedTime,
									EventStream.UnixTimeNowString));						
					}
					_silentReconnect = !_silentReconnect;
				}
			}
			catch (OperationCanceledException)
			{
				// A cancelled popup counts as a declined retry.
				result = false;
			}

			if (!alwaysRetry && !result)
			{
				throw new RetryingCanceledException();
			}
		}

		/// <summary>
		/// Playing-around and session-taken codes get their own popup; every other code gets the
		/// session-expired popup.
		/// </summary>
		private async Task SessionReconnect(IViewContext viewContext, long errorCode, bool isCritical,
			bool reconnectHack)
		{
			try
			{
				GenericPopup popup = errorCode == RequestManager.PlayingAroundCode ||
				                     errorCode == RequestManager.SessionTakenCode
					? await _screenFactory.PlayingAroundPopup()
					: await _screenFactory.SessionExpiredPopup();

				await viewContext.ShowModal(popup);
			}
			catch (OperationCanceledException)
			{
				// Cancelling the popup skips the reconnect, so the caller retries the task.
				return;
			}

			if (!reconnectHack)
			{
				Reconnect();
			}
			else
			{
				// With reconnectHack set, the exception is thrown without reloading the game.
				throw new ReconnectInAppException();
			}
		}

		private void Reconnect()
		{
			_stageManager.ReloadGame();
			// Throwing after the reload stops the caller's retry loop from running the task again.
			throw new ReconnectInAppException();
		}
	}
}
