// A plain stand-in of the Galmeria push and inbox SDK (no registry serves it; no Galmeria server here):
// a failed request of the SDK.
namespace Com.Galmeria.Exceptions
{
    public class GalmeriaClientException : Java.Lang.Exception
    {
        public GalmeriaClientException(string message) : base(message)
        {
        }
    }
}
