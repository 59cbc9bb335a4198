// A plain stand-in of the Android API (no Android runs here): this machine has no phone radio.
namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        public PhoneType PhoneType
        {
            get { return PhoneType.None; }
        }

        public string NetworkOperatorName
        {
            get { return ""; }
        }

        public string NetworkOperator
        {
            get { return ""; }
        }

        /// <summary>
        /// Null: a device without a phone radio has no IMEI.
        /// </summary>
        public string DeviceId
        {
            get { return null; }
        }
    }
}
