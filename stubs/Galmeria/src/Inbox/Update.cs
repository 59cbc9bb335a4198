// A plain stand-in of the Galmeria push and inbox SDK (no registry serves it; no Galmeria server here):
// the inbox's messages come from the server, so none are loaded.
namespace Com.Galmeria.Inbox
{
    public class Update : Java.Lang.Object
    {
        public void LoadDeviceMessages_V3(string type)
        {
            Utils.Utils.Debug("Inbox update (" + type + "): no Galmeria server");
        }
    }
}
