using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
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
using ZipFile = System.IO.Compression.ZipFile;

namespace PluginTests
{
    /// <summary>
    /// A player logged in to the game server stand-in through the app's request pipeline, whose
    /// HttpClient keeps each request body it sends; and a SlotsGame whose assets are a folder
    /// holding empty machine packages and empty reel configs ("{}": the engine's defaults) for
    /// every machine id, over a 1136x640 screen.
    /// </summary>
    public sealed class PluginRig : IDisposable
    {
        private static readonly Lazy<string> Assets = new Lazy<string>(WriteAssets);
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
            var platform = Stand.Create<IPlatform>("FileSystem", Stand.Create<IFileSystem>("AssetStorage", new FileStorage(Assets.Value)));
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

        // 5 reels of 3 icons; the engine's defaults for the rest.
        private const string DefaultConfig = "{ \"staticConfig\": { \"reels\": [[1,2,3],[1,2,3],[1,2,3],[1,2,3],[1,2,3]], \"spinFramerate\": 60 },"
            + " \"anticipationParameters\": { \"anticipationIcons\": [], \"anticipationMinIconsForWin\": [] },"
            + " \"regularSpin\": { \"directions\": [1,1,1,1,1] }, \"freeSpin\": { \"directions\": [1,1,1,1,1] },"
            + " \"turboSpin\": { \"directions\": [1,1,1,1,1] }, \"giftSpin\": { \"directions\": [1,1,1,1,1] } }";

        private static string WriteAssets()
        {
            var folder = Path.Combine(Path.GetTempPath(), "plugin-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var zip = ZipFile.Open(Path.Combine(folder, "game_common.zip"), ZipArchiveMode.Create))
            {
                foreach (var name in new[] { "default_config" }.Concat(Enumerable.Range(1, 111).Select(id => "game_config_" + id)))
                {
                    using (var writer = new StreamWriter(zip.CreateEntry("slot/nre/" + name + ".json").Open()))
                    {
                        writer.Write(name == "default_config" ? DefaultConfig : "{}");
                    }
                }
            }
            using (var zip = ZipFile.Open(Path.Combine(folder, "game107_common.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("slot/game_config.json").Open()))
            {
                writer.Write("{ \"gameConfigs\": [ {}, {} ] }");
            }
            foreach (var package in new[] { "game", "game4", "game38" })
            {
                ZipFile.Open(Path.Combine(folder, package + ".zip"), ZipArchiveMode.Create).Dispose();
            }
            return folder;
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
