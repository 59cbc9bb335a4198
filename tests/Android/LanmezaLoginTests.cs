using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Lanmeza.Android;
using Lanmeza.Common;
using Lanmeza.Common.Exceptions;
using Lanmeza.Common.Types;
using Xunit;

namespace AndroidTests
{
    public class LanmezaLoginTests
    {
        /// <summary>
        /// The client's app id 42 shows up as app-id=42 in the request and as the vb42 scheme that
        /// a valid answer must use.
        /// </summary>
        private static readonly LanmezaClient Client = new LanmezaClient(42, new List<LanmezaPermissions> { LanmezaPermissions.GetFriendsList }, null);

        [Fact]
        public async Task LoginAsksTheLanmezaAppWithRequest777AndItsAnswerGivesTheToken()
        {
            using (var rig = new AndroidRig())
            {
                // Installing the package is what makes the Lanmeza app count as present; the last
                // test leaves it out and gets the store page instead.
                rig.Context.PackageManager.Install(new PackageInfo { PackageName = "com.lanmeza.voip" });
                Intent asked = null;
                var requestCode = -1;
                rig.Context.ActivityStarting += (intent, code) =>
                {
                    asked = intent;
                    requestCode = code;
                };
                var communicator = new AndroidAppToLanmezaCommunicator(rig.Activity, "market://details?id=com.lanmeza.voip");

                // The task is not awaited here: it stays pending until HandleIntent runs below.
                var login = communicator.AuthenticateAsync(Client);

                Assert.Equal(AndroidAppToLanmezaCommunicator.ACTIVITY_RESULT_CODE, requestCode);
                // Checking the literal as well pins the constant at 777.
                Assert.Equal(777, requestCode);
                Assert.Equal(Intent.ActionView, asked.Action);
                Assert.StartsWith("lanmeza://auth/?app-id=42&scope=" + Client.AllPermitionsScope, asked.DataString);
                Assert.EndsWith("&identifier=" + communicator.ApplicationIdentifier, asked.DataString);
                Assert.False(login.IsCompleted);

                // The Lanmeza app answers by opening the app's own scheme with the token.
                var answer = new Intent(Intent.ActionView, Android.Net.Uri.Parse("vb42://auth/?authorized=1&token=tok-123"));
                Assert.True(communicator.IsValidIntent(answer));
                // The same answer under the scheme for id 43, rather than the client's 42, is not
                // accepted.
                Assert.False(communicator.IsValidIntent(new Intent(Intent.ActionView, Android.Net.Uri.Parse("vb43://auth/?authorized=1&token=x"))));
                communicator.HandleIntent(answer);

                Assert.Equal("tok-123", await login);
            }
        }

        [Fact]
        public async Task AnswerWithoutATokenCancelsTheLogin()
        {
            using (var rig = new AndroidRig())
            {
                rig.Context.PackageManager.Install(new PackageInfo { PackageName = "com.lanmeza.voip" });
                rig.Context.ActivityStarting += (intent, code) => { };
                var communicator = new AndroidAppToLanmezaCommunicator(rig.Activity, "market://details?id=com.lanmeza.voip");

                var login = communicator.AuthenticateAsync(Client);
                // The literal string null as the token counts as no token, so the pending login is
                // cancelled rather than completed.
                communicator.HandleIntent(new Intent(Intent.ActionView, Android.Net.Uri.Parse("vb42://auth/?authorized=1&token=null")));

                await Assert.ThrowsAnyAsync<TaskCanceledException>(() => login);
            }
        }

        [Fact]
        public async Task WithoutTheLanmezaAppTheStorePageOpens()
        {
            using (var rig = new AndroidRig())
            {
                Intent asked = null;
                rig.Context.ActivityStarting += (intent, code) => asked = intent;
                var communicator = new AndroidAppToLanmezaCommunicator(rig.Activity, "market://details?id=com.lanmeza.voip");

                // Nothing is installed, so the call throws and the store address given to the
                // constructor is the intent that gets started.
                await Assert.ThrowsAsync<LanmezaApplicationRemovedException>(() => communicator.AuthenticateAsync(Client));
                Assert.Equal("market://details?id=com.lanmeza.voip", asked.DataString);
            }
        }
    }
}
