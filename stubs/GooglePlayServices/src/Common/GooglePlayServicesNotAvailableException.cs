// A plain stand-in of Google Play services (no registry serves it).
namespace Android.Gms.Common
{
    public class GooglePlayServicesNotAvailableException : Java.Lang.Exception
    {
        public GooglePlayServicesNotAvailableException(int errorCode) : base("Google Play services not available: " + errorCode)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
