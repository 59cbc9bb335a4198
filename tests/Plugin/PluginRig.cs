using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ApiCommunication.API.Infra;
using ApiCommunication.API.Infra.Conveyor;
using Core.Http;
using Evtero;
using Evtero.FileSystem;
using Evtero.Graphics;
using Evtero.Storage;
using Slots.Common;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.Model;
using Slots.Common.DeviceInfo;
using Slots.Common.Lobby;
using Slots.Common.Network;
using Slots.Common.Plugin;
using SlotsCommonTests.Services;
using Stand = EngineTests.Content.ContentManagerTests.Stand;

namespace PluginTests
{
    /// <summary>
    /// A player logged in to the game server stand-in through the app's request pipeline, whose
    /// HttpClient keeps each request body it sends; and a SlotsGame whose assets are the app's own
    /// (its reel configs and machine packages, as the host has them), over a 1136x640 screen.
    /// </summary>
    public sealed class PluginRig : IDisposable
    {
        private static readonly string Assets = Path.Combine(AppContext.BaseDirectory, "Assets");
        private readonly GameServer.Server _server = new GameServer.Server(TextWriter.Null, new Random(5));
        private readonly ServiceRig _services;
        private readonly CancellationTokenSource _frames = new CancellationTokenSource();

        public PluginRig()
        {
            _server.Start(0);
            _services = new ServiceRig(_server.BaseUrl, false);
            var conveyor = new RequestConveyor(new ApiRequestManager(new DtoFormatter(), new HttpService(() => new HttpClient(Sent, false)), _services.UriResolver))
            {
                Steps = new IRequestConveyorStep[0]
            };
            Requests = new RequestManager(conveyor, Session);
            Task.Run(async () =>
            {
                while (!_frames.IsCancellationRequested)
                {
                    Requests.ForceMakeRequests();
                    await Task.Delay(5);
                }
            });
            Game = CreateGame();
            GameService = new GameService(Requests, new RecordingAggregator());
        }

        public Recorder Sent { get; } = new Recorder();
        public RequestManager Requests { get; private set; }
        public GameService GameService { get; private set; }
        public SlotsGame Game { get; private set; }
        public GameSession Session { get { return _services.Session; } }
        public UserSettings Settings { get { return _services.Settings; } }

        public static SlotsGame CreateGame()
        {
            var platform = Stand.Create<IPlatform>("FileSystem", Stand.Create<IFileSystem>("AssetStorage", new FileStorage(Assets)));
            // The screen the machines lay out on (DeviceScreen), as the app's platform has it.
            ((Stand)(object)platform).Values["get_GraphicsDevice"] = new GraphicsDevice(new Rectangle(0, 0, 1136, 640));
            return new SlotsGame(platform);
        }

        /// <summary>
        /// Logs a new player in and reads the user info, as the lobby does before any machine opens.
        /// </summary>
        public async Task LoginAsync()
        {
            Settings.AuthenticationGuid = Guid.NewGuid().ToString();
            await new AuthenticationFlowFacade(Requests, Session, Settings, new TestDeviceInfo(), new TestIdService(), new RecordingAggregator())
                .LoginWithAsync(CredentialType.Anonymous);
            await new LobbyService(Requests, Session, new RecordingAggregator()).GetUserInfoAsync();
        }

        public void Dispose()
        {
            _frames.Cancel();
            _services.Dispose();
            _server.Stop();
        }

        /// <summary>
        /// Keeps the path and body of each request on its way out.
        /// </summary>
        public class Recorder : DelegatingHandler
        {
            public readonly ConcurrentQueue<Tuple<string, string>> Requests = new ConcurrentQueue<Tuple<string, string>>();

            public Recorder() : base(new HttpClientHandler())
            {
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var body = request.Content == null ? null : await request.Content.ReadAsStringAsync();
                Requests.Enqueue(Tuple.Create(request.RequestUri.AbsolutePath, body));
                return await base.SendAsync(request, cancellationToken);
            }
        }
    }
}
