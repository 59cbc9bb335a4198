using System;
using Android.Content;
using Android.Net;
using ApiCommunication.Network;
using Core.Network;
using Evtero;
using Slots.Common;
using Slots.Common.Events;

namespace Slots.Android
{
	/// <summary>
	/// Reports the device's network type as None, Wifi or Cellular, read on demand from the Android
	/// connectivity service. Connection-change events arrive through Handle and go to a Throttler
	/// built with a 500 ms interval and the game thread's synchronization context, which calls
	/// OnChanged. OnChanged raises Changed only when the type differs from the last one it sent.
	/// CheckConnection runs the same comparison directly, without the throttler.
	/// </summary>
	public class AndroidConnectionManager : INetworkConnectionManager, IListener<ConnectionTypeChangedEvent>
	{
		private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof (AndroidConnectionManager).Name);
		private ConnectivityManager _connectivityManager;
		/// <summary>
		/// Starts at the enum's default value, so a first check that finds that same value raises
		/// no event.
		/// </summary>
		private NetworkConnection _currentState;
		private readonly Throttler _checkWithThrottle;

		public event Action<NetworkConnection> Changed = delegate { };

		public AndroidConnectionManager(Context context, IThreadEnvironment gameThreadEnvironment)
		{
			_connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
			_checkWithThrottle = new Throttler(TimeSpan.FromMilliseconds(500), gameThreadEnvironment.SynchronizationContext, OnChanged);
		}

		public NetworkConnection ConnectionType
		{
			get { return GetConnectionType(); }
		}

		public void CheckConnection()
		{
			OnChanged();
		}

		public void Dispose()
		{
			var cm = _connectivityManager;
			if (cm != null)
			{
				// The field is cleared before disposal, so later calls to GetConnectionType see
				// null and report None instead of using a disposed manager.
				_connectivityManager = null;
				cm.Dispose();
			}

			_checkWithThrottle.Dispose();
		}

		private NetworkConnection GetConnectionType()
		{
			NetworkInfo ni = _connectivityManager != null ? _connectivityManager.ActiveNetworkInfo : null;

			if (ni == null || !ni.IsConnectedOrConnecting)
			{
				return NetworkConnection.None;
			}

			// Any connected type other than Wifi counts as Cellular, including ethernet or other
			// non-mobile links.
			return ni.Type != ConnectivityType.Wifi ? NetworkConnection.Cellular : NetworkConnection.Wifi;
		}

		private void OnChanged()
		{
			NetworkConnection networkConnection = GetConnectionType();

			if (_currentState != networkConnection)
			{
				Log.Trace("NetworkConnection event sent: " + networkConnection);
				Changed(networkConnection);
				// The stored state is updated only after the handlers have run.
				_currentState = networkConnection;
			}
		}

		void IListener<ConnectionTypeChangedEvent>.Handle(ConnectionTypeChangedEvent message)
		{
			_checkWithThrottle.Fire();
		}
	}
}
