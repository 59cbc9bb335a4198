// A plain stand-in of the Galmeria push and inbox SDK (no registry serves it; no Galmeria server here):
// the app's settings of the SDK.
namespace Com.Galmeria
{
    public class Configuration : Java.Lang.Object
    {
        public string AppSDKKey { get; set; }

        public string AppSecretKey { get; set; }

        public bool GalmeriaInboxEnable { get; set; }

        public string AppDefaultActivityClass { get; set; }
    }
}
