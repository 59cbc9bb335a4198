// A plain stand-in of the Galmeria push and inbox SDK (no registry serves it; no Galmeria server here):
// the SDK's inbox screen; it shows nothing.
using Android.App;

namespace Com.Galmeria.Activities
{
    public class Inbox : Activity
    {
    }
}
