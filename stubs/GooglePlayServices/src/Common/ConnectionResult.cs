// A plain stand-in of Google Play services (no registry serves it).
namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int ServiceMissing = 1;
    }
}
