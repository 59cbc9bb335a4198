using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Lanmeza.Common;
using Lanmeza.Common.Api;
using Lanmeza.Common.Exceptions;
using Lanmeza.Common.Infrastructure;
using Lanmeza.Common.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LanmezaTests
{
    public class LanmezaTests
    {
        /// <summary>
        /// Stand-in of the Lanmeza app and API on 127.0.0.1: GET /auth/ answers with the callback
        /// data holding a token made from app-id and identifier; POST /get_profile answers the
        /// profile of a token it issued, and status 5 (not authenticated) for any other.
        /// </summary>
        private sealed class LanmezaServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly ConcurrentDictionary<string, string> _users = new ConcurrentDictionary<string, string>();
            public readonly string BaseUrl;

            public LanmezaServer()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                BaseUrl = "http://127.0.0.1:" + port + "/";
                _listener.Prefixes.Add(BaseUrl);
                _listener.Start();
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    var request = context.Request;
                    string body;
                    if (request.Url.AbsolutePath == "/auth/")
                    {
                        var appId = request.QueryString["app-id"];
                        var token = "tk" + appId + "." + request.QueryString["identifier"] + "." + request.QueryString["scope"];
                        _users[token] = appId + "-" + request.QueryString["identifier"];
                        body = Uri.EscapeDataString("vb" + appId + "://auth?authorized=1&token=" + token);
                    }
                    else
                    {
                        var token = (string)JObject.Parse(new StreamReader(request.InputStream).ReadToEnd())["token"];
                        string user;
                        body = _users.TryGetValue(token, out user)
                            ? JsonConvert.SerializeObject(new { status = 0, Id = user, Name = "Player " + user, Photo = "photo-" + user })
                            : JsonConvert.SerializeObject(new { status = 5 });
                    }
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        /// <summary>
        /// Plays the Android communicator's part: opens the auth request (at the stand-in instead of
        /// the Lanmeza app) and reads the token from the callback data.
        /// </summary>
        private sealed class Communicator : IAppToLanmezaCommunicator
        {
            private readonly string _baseUrl;

            public Communicator(string baseUrl)
            {
                _baseUrl = baseUrl;
            }

            public string ApplicationIdentifier
            {
                get { return "sig42"; }
            }

            public async Task<string> AuthenticateAsync(LanmezaClient lanmezaClient)
            {
                var request = string.Format(LanmezaApi.AUTHENTICATE_PATH, lanmezaClient.AppId, lanmezaClient.AllPermitionsScope, ApplicationIdentifier);
                using (var http = new HttpClient())
                {
                    var data = await http.GetStringAsync(request.Replace("lanmeza://", _baseUrl));
                    return LanmezaAuthenticationParser.GetToken(data);
                }
            }
        }

        [Fact]
        public async Task AuthenticateAndProfileRoundTrip()
        {
            using (var server = new LanmezaServer())
            {
                LanmezaApi.BASE_API_URL = server.BaseUrl;
                var manager = new LanmezaRequestManager(new Communicator(server.BaseUrl));
                manager.Update(new LanmezaClient(77, new List<LanmezaPermissions> { LanmezaPermissions.GetProfile, LanmezaPermissions.GetFriendsList }, null));

                await manager.Authenticate();
                var profile = await manager.GetMe();

                Assert.Equal("tk77.sig42.5", manager.AccessToken);
                Assert.True(manager.IsLogged());
                Assert.Equal("77-sig42", profile.Id);
                Assert.Equal("Player 77-sig42", profile.Name);
                Assert.Contains("object_id=photo-77-sig42&", manager.GetUserAvatarUri("77-sig42", 50, 50));
            }
        }

        [Fact]
        public void RejectedAuthorizationCodeThrowsAuthException()
        {
            Assert.Throws<LanmezaAuthException>(() => LanmezaAuthenticationParser.GetToken("vb77://auth?authorized=2&token=tk77"));
        }

        [Fact]
        public async Task NonSuccessStatusThrowsApiException()
        {
            using (var server = new LanmezaServer())
            {
                LanmezaApi.BASE_API_URL = server.BaseUrl;
                var ex = await Assert.ThrowsAsync<LanmezaApiException>(() => new LanmezaApi().GetMe("unknown-token"));
                Assert.Contains("get_profile", ex.Message);
            }
        }
    }
}
