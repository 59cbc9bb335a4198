// A plain stand-in of the Galmeria push and inbox SDK (no registry serves it; no Galmeria server here):
// the screen of one inbox message; it shows nothing.
using Android.App;

namespace Com.Galmeria.Activities
{
    public class InboxMessage : Activity
    {
    }
}
