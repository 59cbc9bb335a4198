/*
 * Builds the device identifiers sent with installation tracking requests. The constructor makes
 * sure UserSettings holds a GUID. GetUdid derives one cached ID from the serial number, the
 * Android ID or that GUID. InitializeAuthRequest copies every identifier onto the request.
 */
using System;
using Android.Content;
using Android.Telephony;
using Native = Android.Provider.Settings;
using Slots.Common;
using Slots.Common.Authentication.Model;
using Slots.Common.DeviceInfo;

namespace BrivaRix.Android
{
	public class AndroidIdService : IIdService
	{
        private const string BLACK_LIST_SERIAL_NUMBER = "0123456789abcdef";
        private const string BLACK_LIST_ANDRID_ID = "9774d56d682e549c";
		private readonly IDeviceInfo _deviceInfo;
		private readonly UserSettings _userSettings;
		private readonly Context _context;
        private string _udid = null;
        
        /// <summary>
        /// One-character prefixes that record which source the UDID came from.
        /// </summary>
        private string SERIAL_NO = "1";
        private string ANDROID_ID = "2";
        private string GENERATED_ID = "3";

        public AndroidIdService(IDeviceInfo deviceInfo, UserSettings userSettings, Context context)
        {
            _deviceInfo = deviceInfo;
            _userSettings = userSettings;
            _context = context;

            // Creating the GUID here means the GetUdid fallback and request.guid have a value once
            // construction is done; an existing GUID is kept unchanged.
            if (_userSettings.Guid == null)
            {
                _userSettings.Guid = Guid.NewGuid().ToString();
            }
        }

        public void InitializeAuthRequest(InstallationTrackingParametersRequestPart request)
        {
            request.macAddress = _deviceInfo.MacAddress;
            request.udid = GetUdid();
            request.odid = GetIMEI();
            request.guid = _userSettings.Guid;
            request.androidId = GetNativeUdid();
            string advertisingId = _deviceInfo.GetAdvertisingId();
            // A null advertising ID leaves request.advertiserId untouched, for example while
            // GPService is still looking it up.
            if (advertisingId != null)
            {
                request.advertiserId = advertisingId;
            }
        }

        public string GetUdid()
        {
            if (_udid == null)
            {
                string androidId = Native.Secure.GetString(_context.ContentResolver, Native.Secure.AndroidId);
                string serialNo = global::Android.OS.Build.Serial;
                // The serial wins when it has at least 10 characters and differs from the
                // blacklisted value in any letter case, so serial ABC1234567 gives 1ABC1234567.
                // Otherwise the Android ID is tried under the same length rule and its own
                // blacklisted value, giving 2 plus the ID. If both fail, the result is 3 plus the
                // stored GUID.
                if ( !string.IsNullOrEmpty(serialNo) &&
                     (serialNo.Length >= 10) &&
                     (serialNo.ToLower() != BLACK_LIST_SERIAL_NUMBER )
                    )
                {
                    _udid = SERIAL_NO + serialNo;
                }
                else if ( !string.IsNullOrEmpty(androidId) && 
                          (androidId.Length >= 10) &&
                          (androidId != BLACK_LIST_ANDRID_ID)
                        )
                {
                    _udid = ANDROID_ID + androidId;
                }
                else
                {
                    _udid = GENERATED_ID + _userSettings.Guid;
                }
            }

            return _udid;
        }

      
		private string GetIMEI()
        {
			return ((TelephonyManager)_context.GetSystemService(Context.TelephonyService)).DeviceId;
        }

        public string GetNativeUdid() 
        {
            return Native.Secure.GetString(_context.ContentResolver, Native.Secure.AndroidId);
        }
    }
}
