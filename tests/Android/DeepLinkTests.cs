using System.Threading.Tasks;
using Android.App;
using Android.Content;
using BrivaRix.Android;
using BrivaRix.Android.Activities;
using BrivaRix.Common;
using Core;
using Xunit;

namespace AndroidTests
{
    /// <summary>
    /// The launcher activity's early start (its logs, crash handling) is the process's; these tests
    /// run alone, after the others.
    /// </summary>
    [CollectionDefinition("Launcher activity", DisableParallelization = true)]
    public class LauncherActivityCollection
    {
    }

    [Collection("Launcher activity")]
    public class DeepLinkTests
    {
        [Fact]
        public void ALinkTheAppIsOpenedWithIsQueuedForTheGame()
        {
            using (var rig = new AndroidRig(typeof(MainApplication)))
            {
                var instrumentation = new Instrumentation();
                var link = new Intent(Intent.ActionView, Android.Net.Uri.Parse("wildluckcasino://gift?coupon_token=tok-7"))
                    .AddCategory(Intent.CategoryBrowsable).AddCategory(Intent.CategoryDefault);
                var activity = instrumentation.NewActivity(typeof(AndroidMainGoogleActivity), rig.Context, rig.Application, link);

                instrumentation.CallActivityOnCreate(activity, null);

                var queued = new TaskCompletionSource<DeepLinkItem>();
                Static.DeeplinkingService.ProcessLinks(item =>
                {
                    queued.TrySetResult(item);
                    return Task.FromResult(true);
                });
                Assert.True(queued.Task.Wait(5000));
                Assert.Equal("tok-7", Assert.IsType<GiftDeeplinkItem>(queued.Task.Result).Token);
                instrumentation.CallActivityOnDestroy(activity);
            }
        }
    }
}
