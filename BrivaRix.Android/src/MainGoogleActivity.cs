/*
 * Main activity for the Google build, which adds push and inbox broadcast receivers,
 * notification-service lifecycle calls and billing result handling on top of the shared main
 * activity. Intents that arrive before the game finishes initialising are held and replayed once
 * AfterGameInitialized runs. The push receiver is registered only while the activity is in the
 * foreground, while the inbox and push-registered receivers live from initialisation until
 * destroy. Lifecycle forwarding resolves the notification service from the container and silently
 * skips the call when it is not yet available.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Autofac;
using BrivaRix.Android.BroadcastReceivers;
using BrivaRix.Android.Notifications;
using static BrivaRix.Common.Static;
using Slots.Android.Notifications;
using Slots.Common.Notifications;

namespace BrivaRix.Android
{
	public abstract class MainGoogleActivity : Activities.MainActivity
	{
		private PushInForegroundBroadcastReceiver _pushBroadcastReceiver;
		private InboxRefreshBroadcastReceiver _inboxRefreshBroadcastReceiver;
		private bool _pushBroadcastReceiverRegistered;
		private PushRegisteredBroadcastReceiver _pushRegisteredBroadcastReceiver;
		/// <summary>
		/// Flipped in AfterGameInitialized; until then HandleIntent buffers intents instead of
		/// passing them to the notification service.
		/// </summary>
		protected bool _gameInitialized;

		/// <summary>
		/// Guards _pushBroadcastReceiverRegistered so registration and unregistration never
		/// interleave.
		/// </summary>
		private readonly object _pushSyncRoot = new object();

		/// <summary>
		/// Only the most recent pre-initialisation intent is kept; earlier ones are overwritten.
		/// </summary>
		private Intent _lastIntent;

		protected override AndroidBootstrapper CreateBootstrapper()
		{
			return new AndroidGoogleBootstrapper(this, _earlyBootstrapper);
		}

		protected override void AfterGameInitialized()
		{
			// For one manufacturer, matched case-insensitively, texture buffering is raised before
			// the base initialisation step runs.
			if (string.Equals(Build.Manufacturer, "HTC", StringComparison.OrdinalIgnoreCase))
			{
				DeviceEnvironment.TextureBufferingLevel = 3;
			}
			base.AfterGameInitialized();
		    // Set before the buffered intent is replayed on the next line, so intents arriving
		    // from now on go straight to the service; the replayed value is null if none arrived.
		    _gameInitialized = true;

			((AndroidGalmeriaService)Bootstrapper.Container.Resolve<IGalmeriaService>()).HandleIntent(_lastIntent);
	        
			var eventAggregator = Bootstrapper.Container.Resolve<Slots.Common.EventAggregator>();
			_pushBroadcastReceiver = new PushInForegroundBroadcastReceiver(eventAggregator);
			// Any OnResume before this point found no receiver and skipped registration, so the
			// push receiver is registered here for the first time.
			RegisterPushBroadcastReceiver();

			_inboxRefreshBroadcastReceiver = new InboxRefreshBroadcastReceiver(eventAggregator);
			RegisterReceiver(_inboxRefreshBroadcastReceiver, new IntentFilter(NotificationConstants.GetIntentRefreshInbox(this)));

			_pushRegisteredBroadcastReceiver = new PushRegisteredBroadcastReceiver(eventAggregator);
			RegisterReceiver(_pushRegisteredBroadcastReceiver, new IntentFilter(NotificationConstants.GetIntentPushRegistered(this)));
		}

		protected override void HandleIntent(Intent intent)
		{
		    if (_gameInitialized)
		    {
                ((AndroidGalmeriaService)Bootstrapper.Container.Resolve<IGalmeriaService>()).HandleIntent(intent);
		    }
		    else
		    {
		        _lastIntent = intent;
		    }
			base.HandleIntent(intent);
		}

		protected override void OnStart()
		{
			base.OnStart();
			RunIfRegistered(galmeriaService => galmeriaService.OnStart());
		}

		protected override void OnResume()
		{
			// Registering in OnResume and unregistering in OnPause means foreground push
			// broadcasts are received only while the activity is visible.
			RegisterPushBroadcastReceiver();
			base.OnResume();
			RunIfRegistered(galmeriaService => galmeriaService.Refresh());
		}

		protected override void OnPause()
		{
			UnregisterPushBroadcastReceiver();
			base.OnPause();
		}

		protected override void OnStop()
		{
			base.OnStop();
			RunIfRegistered(galmeriaService => galmeriaService.OnStop());
		}

		protected override void OnDestroy()
		{
			// Both receivers exist only once initialisation has finished, so destroying the
			// activity earlier skips the unregister calls.
			if (_inboxRefreshBroadcastReceiver != null)
			{
				UnregisterReceiver(_inboxRefreshBroadcastReceiver);
			}
			if (_pushRegisteredBroadcastReceiver != null)
			{
				UnregisterReceiver(_pushRegisteredBroadcastReceiver);
			}
			base.OnDestroy();
		}

		protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			if (intent != null)
			{
				RunIfRegistered(galmeriaService => galmeriaService.ParseExtraFields(intent));
			}
		}
		
		/// <summary>
		/// Does nothing when the bootstrapper or container is not built yet or no notification
		/// service is registered; otherwise the service is cast to the Android implementation.
		/// </summary>
		private void RunIfRegistered(Action<AndroidGalmeriaService> action)
		{
			if (Bootstrapper != null && Bootstrapper.Container != null)
			{
				IGalmeriaService galmeriaService;
				if (Bootstrapper.Container.TryResolve(out galmeriaService))
				{
					action((AndroidGalmeriaService)galmeriaService);
				}
			}
		}
        
	    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
	    {
            if (Bootstrapper != null && Bootstrapper.Container != null)
            {
                Slots.Android.Payments.IPlayBillingService playBillingService;
                // The billing service gets first chance at the result; when it reports the result
                // as handled, the base activity never sees it.
                if (Bootstrapper.Container.TryResolve(out playBillingService) &&
                    playBillingService.HandleActivityResult(requestCode, resultCode, data))
                {
                    return;
                }
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

		private void RegisterPushBroadcastReceiver()
		{
			lock (_pushSyncRoot)
			{
				// The flag prevents double registration, and it also guards the matching
				// unregister, since Android throws when unregistering a receiver that is not
				// registered.
				if (!_pushBroadcastReceiverRegistered && _pushBroadcastReceiver != null)
				{
					// Priority 2 on the filter orders this receiver ahead of lower-priority
					// receivers for the same ordered broadcast.
					var intentFilter = new IntentFilter(NotificationConstants.GetIntentPushMessage(this))
					{ Priority = 2 };
					RegisterReceiver(_pushBroadcastReceiver, intentFilter);
					_pushBroadcastReceiverRegistered = true;
				}
			}
		}

		private void UnregisterPushBroadcastReceiver()
		{
			lock (_pushSyncRoot)
			{
				if (_pushBroadcastReceiverRegistered && _pushBroadcastReceiver != null)
				{
					UnregisterReceiver(_pushBroadcastReceiver);
					_pushBroadcastReceiverRegistered = false;
				}
			}
		}
	}
}
