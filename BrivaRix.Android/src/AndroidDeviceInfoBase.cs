/*
 * Gathers device, OS, storage, memory and network-operator facts for the shared IDeviceInfo
 * contract by querying Android system services and Build constants each time a property is read.
 * Package info is read once in the constructor, and the activity manager and MAC address are
 * cached, but everything else is queried fresh. Subclasses supply the two client types and may
 * override the advertising-id hooks.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net.Wifi;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Slots.Common.DeviceInfo;

namespace BrivaRix.Android
{
	public abstract class AndroidDeviceInfoBase : IDeviceInfo
	{
		private readonly Activity _activity;
		private ActivityManager _activityManager;
		private readonly PackageInfo _packageInfo;
		private string _macAddress;

		public abstract ClientType StandaloneClientType { get; }

		public abstract ClientType SocialNetworkClientType { get; }

		protected AndroidDeviceInfoBase(Activity activity)
		{
			_activity = activity;
			// Read once here; ApplicationVersion and ResourcesDeviceType both depend on this
			// snapshot, so a later package update is not reflected until a new instance is made.
			_packageInfo = _activity.PackageManager.GetPackageInfo(_activity.PackageName, PackageInfoFlags.MetaData);
		}

		private ActivityManager ActivityManager
		{
			get
			{
				// Lazily cached, but if the service lookup returns null the lookup is simply
				// repeated on the next read.
				_activityManager = _activityManager ?? _activity.GetSystemService(Context.ActivityService) as ActivityManager;
				return _activityManager;
			}
		}

		public long AvailableDeviceFreeSpace
		{
			get
			{
				var dataStat = new StatFs(Environment.DataDirectory.Path);
				// Casting to long before multiplying avoids int overflow, e.g. 4096-byte blocks ×
				// 1,000,000 blocks = 4,096,000,000 bytes, which exceeds int.MaxValue.
				long dataFreeSpace = (long)dataStat.BlockSize * dataStat.AvailableBlocks;
				// When external storage is not mounted, only the data partition counts; otherwise
				// the smaller of the two free spaces is reported.
				if (Environment.ExternalStorageState != Environment.MediaMounted)
				{
					return dataFreeSpace;
				}
				var externalStat = new StatFs(Environment.ExternalStorageDirectory.Path);
				long externalFreeSpace = (long)externalStat.BlockSize * externalStat.AvailableBlocks;
				return Java.Lang.Math.Min(dataFreeSpace, externalFreeSpace);
			}
		}

		public DeviceType HardwareDeviceType
		{
			get
			{
				var telephonyManager = _activity.GetSystemService(Context.TelephonyService) as TelephonyManager;
				// A device whose telephony manager reports no phone radio is treated as a tablet;
				// a missing telephony manager falls through to Phone.
				if (telephonyManager != null && telephonyManager.PhoneType == PhoneType.None)
				{
					return DeviceType.Tablet;
				}
				return DeviceType.Phone;
			}
		}

		public Evtero.Size ResourcesSize
		{
			get { return new Evtero.Size(1136, 640); }
		}

		public double TimeZoneOffset
		{
			get
			{
				var timeZone = Java.Util.TimeZone.Default;
				if (timeZone != null)
				{
					// GetOffset gives milliseconds for the current instant (daylight saving
					// included), divided by 3,600,000 to get hours, e.g. 19,800,000 ms becomes
					// 5.5.
					return timeZone.GetOffset(new Java.Util.Date().Time) / 3600000f;
				}
				return 0d;
			}
		}

		public string ApplicationVersion
		{
			get { return _packageInfo.VersionName; }
		}

		public string DeviceUniqueIdentifier
		{
			get { return Settings.Secure.GetString(_activity.ContentResolver, Settings.Secure.AndroidId); }
		}

		private WifiInfo ConnectionInfo
		{
			get
			{
				var wifiManager = _activity.GetSystemService(Context.WifiService) as WifiManager;
				if (wifiManager != null)
				{
					return wifiManager.ConnectionInfo;
				}
				return null;
			}
		}

		public string MacAddress
		{
			get
			{
				var connectionInfo = ConnectionInfo;
				if (connectionInfo != null)
				{
					// The last non-null reading is cached, so when Wi-Fi info is unavailable the
					// previous value is returned, or null if none was ever read.
					_macAddress = connectionInfo.MacAddress;
				}
				return _macAddress;
			}
		}

		public string OsName
		{
			get { return "Android"; }
		}

		public string DeviceName
		{
			get { return Build.Model; }
		}

		public string OsVersion
		{
			get { return Build.VERSION.Release; }
		}

		public string VendorId
		{
			get { return Build.Manufacturer; }
		}

		public long AvailableMemory
		{
			get
			{
				var memoryInfo = new ActivityManager.MemoryInfo();
				ActivityManager.GetMemoryInfo(memoryInfo);
				return memoryInfo.AvailMem;
			}
		}

		public long MemoryUsage
		{
			get
			{
				var runtime = Java.Lang.Runtime.GetRuntime();
				// The Java heap in use (total minus free) is added to the native heap allocation
				// to give the process's combined usage in bytes.
				long managedUsage = runtime.TotalMemory() - runtime.FreeMemory();
				long nativeUsage = Debug.NativeHeapAllocatedSize;
				return managedUsage + nativeUsage;
			}
		}

		public PlatformType PlatformType
		{
			get { return PlatformType.Android; }
		}

		public DeviceType ResourcesDeviceType
		{
			get
			{
				// Version codes in the half-open range 40000 to 49999 select tablet resources,
				// e.g. 41234 gives Tablet and 50000 gives Phone.
				if (40000 <= _packageInfo.VersionCode && _packageInfo.VersionCode < 50000)
				{
					return DeviceType.Tablet;
				}
				return DeviceType.Phone;
			}
		}

		/// <summary>
		/// Base default reports no advertising id and no limited tracking; subclasses override
		/// these two methods when a provider is available.
		/// </summary>
		public virtual string GetAdvertisingId()
		{
			return "";
		}

		public virtual bool IsLimitedTracking()
		{
			return false;
		}

		public string Carrier
		{
			get
			{
				var telephonyManager = _activity.GetSystemService(Context.TelephonyService) as TelephonyManager;
				if (telephonyManager == null)
				{
					return "";
				}
				return telephonyManager.NetworkOperatorName;
			}
		}

		public int MNC
		{
			get { return GetNerworkOperatorParam(NerworkOperatorType.MNC); }
		}

		public int MCC
		{
			get { return GetNerworkOperatorParam(NerworkOperatorType.MCC); }
		}

		private int GetNerworkOperatorParam(NerworkOperatorType paramType)
		{
			var telephonyManager = _activity.GetSystemService(Context.TelephonyService) as TelephonyManager;
			string networkOperator = telephonyManager != null ? telephonyManager.NetworkOperator : "";
			// The operator string must have at least five characters: the first three are parsed
			// as MCC and the rest as MNC, e.g. "31026" gives MCC 310 and MNC 26. A failed parse
			// leaves 0.
			if (networkOperator == null || networkOperator.Length < 5)
			{
				return 0;
			}
			int value = 0;
			switch (paramType)
			{
				case NerworkOperatorType.MCC:
					int.TryParse(networkOperator.Substring(0, 3), out value);
					break;
				case NerworkOperatorType.MNC:
					int.TryParse(networkOperator.Substring(3, networkOperator.Length - 3), out value);
					break;
			}
			return value;
		}

		private enum NerworkOperatorType
		{
			MCC = 0,
			MNC = 1,
		}
	}
}
