/*
 * Tests the Lanmeza login and API client against a local GameServer.Server. Each test that calls
 * the server starts it, points the static LanmezaApi.BASE_API_URL at the server's "lanmeza/" path,
 * and stops the server in a finally block. The nested Communicator builds the app's auth reply
 * itself and hands it to the real LanmezaAuthenticationParser, so the token the manager gets is
 * whatever that parser reads out of the reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Lanmeza.Common;
using Lanmeza.Common.Api;
using Lanmeza.Common.Exceptions;
using Lanmeza.Common.Infrastructure;
using Lanmeza.Common.Types;
using Xunit;

namespace LanmezaTests
{
    public class LanmezaTests
    {
        /// <summary>
        /// Plays the Android communicator's part: the Lanmeza app's answer to the auth request
        /// (AndroidTests.LanmezaLoginTests drive the real one) carries a token for the app.
        /// </summary>
        private sealed class Communicator : IAppToLanmezaCommunicator
        {
            public string ApplicationIdentifier
            {
                get { return "sig42"; }
            }

            public Task<string> AuthenticateAsync(LanmezaClient lanmezaClient)
            {
                return Task.FromResult(LanmezaAuthenticationParser.GetToken("vb" + lanmezaClient.AppId + "://auth?authorized=1&token=tk" + lanmezaClient.AppId));
            }
        }

        [Fact]
        public async Task AuthenticateAndProfileRoundTrip()
        {
            // The fixed seed makes the server's random choices repeat from run to run, so the
            // profile it returns can be checked by value.
            var server = new GameServer.Server(TextWriter.Null, new Random(3));
            server.Start(0);
            try
            {
                // BASE_API_URL is static, so it has to be set after Start gives the server its
                // BaseUrl and before the first request.
                LanmezaApi.BASE_API_URL = server.BaseUrl + "lanmeza/";
                var manager = new LanmezaRequestManager(new Communicator());
                // Update has to come before Authenticate, because the communicator builds its
                // reply from the client's AppId.
                manager.Update(new LanmezaClient(77, new List<LanmezaPermissions> { LanmezaPermissions.GetProfile, LanmezaPermissions.GetFriendsList }, null));

                await manager.Authenticate();
                var profile = await manager.GetMe();

                Assert.Equal("tk77", manager.AccessToken);
                Assert.True(manager.IsLogged());
                Assert.Equal("lz1", profile.Id);
                Assert.Equal("Lanmeza player 1", profile.Name);
            }
            finally
            {
                // Stopping in finally also shuts the server down when an assertion above fails.
                server.Stop();
            }
        }

        [Fact]
        public void RejectedAuthorizationCodeThrowsAuthException()
        {
            // The same reply as a successful login, except that authorized is 2 rather than 1, so
            // the parser throws instead of returning the token.
            Assert.Throws<LanmezaAuthException>(() => LanmezaAuthenticationParser.GetToken("vb77://auth?authorized=2&token=tk77"));
        }

        [Fact]
        public async Task NonSuccessStatusThrowsApiException()
        {
            var server = new GameServer.Server(TextWriter.Null, new Random(3));
            server.Start(0);
            try
            {
                LanmezaApi.BASE_API_URL = server.BaseUrl + "lanmeza/";
                // Nobody has that id: the API answers status 9 (invalid destination).
                var ex = await Assert.ThrowsAsync<LanmezaApiException>(() => new LanmezaApi().SendMessage("tk1", "nobody", LanmezaMessageType.Invite, 1, "hi", "", ""));
                // The exception message names the API method that failed.
                Assert.Contains("send_message", ex.Message);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
