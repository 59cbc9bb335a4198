/*
 * An empty receiver whose attributes declare it for GCM RECEIVE and REGISTRATION intents, accepted
 * only from senders holding the c2dm SEND permission. Its generic base class is bound to
 * GCMIntentService, which does the handling.
 */
using Android.App;
using Android.Content;
using PushSharp.Client;

using System.Diagnostics.CodeAnalysis;

namespace BrivaRix.Android.Notifications
{
    [BroadcastReceiver(Permission = "com.google.android.c2dm.permission.SEND")]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" }, Categories = new[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.REGISTRATION" }, Categories = new[] { "@PACKAGE_NAME@" })]
    [SuppressMessage("Microsoft.Maintainability", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "Android")]
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Android")]
    public class GCMBroadcastReceiver : PushHandlerBroadcastReceiverBase<GCMIntentService>
    {
    }
}
