/*
 * Exercises the ApiCommunication request path end to end against a real HTTP listener on the
 * loopback interface. GameServer answers posted JSON in an {data, error} envelope, zlib-compressed
 * when asked, and counts what it served. GameApi implements the library's communicator, formatter,
 * URI resolver, settings and network interfaces in one object, and joins them into a
 * RequestConveyor with a retry step. Each test sends requests through that conveyor and checks the
 * decoded reply together with the server's counters: decompression, a retry after a timeout, and
 * error-code handling. The last test checks InflateStream alone on raw deflate data.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ApiCommunication.API.Infra;
using ApiCommunication.API.Infra.Communicators;
using ApiCommunication.API.Infra.Conveyor;
using ApiCommunication.Exceptions;
using ApiCommunication.Http;
using ApiCommunication.Network;
using Core.Http;
using Core.Network;
using Evtero.Zlib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ApiCommunicationTests
{
    public class ApiCommunicationTests
    {
        /// <summary>
        /// Data part of a successful reply. The field name must match the server's "sum" key for
        /// JSON binding.
        /// </summary>
        public class SumReply
        {
            public int sum;
        }

        /// <summary>
        /// Wrapper around every reply. GameApi has the library deserialize the body into this type
        /// and then unwraps it. A reply without data, as /fail sends, leaves data at its default.
        /// </summary>
        private class Envelope<T>
        {
            public T data;
            /// <summary>
            /// Zero means success. ProcessResponse treats any other value as an error code.
            /// </summary>
            public long error;
        }

        /// <summary>
        /// Game server stand-in on 127.0.0.1: /sum answers a+b of the posted JSON, deflated when the
        /// client accepts it; /slow answers the same, but its first request only after 3 s;
        /// /fail answers error code -705.
        /// </summary>
        private sealed class GameServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public readonly string BaseUrl;
            /// <summary>
            /// Incremented once per accepted request, on every path, before the body is read.
            /// Handlers run concurrently, so both counters are updated with Interlocked.
            /// </summary>
            public int Requests;
            public int Deflated;

            public GameServer()
            {
                // Port 0 makes the OS choose a free port, which is read and released so
                // HttpListener can take it. HttpListener prefixes need an explicit port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // An HttpListener prefix must end in a slash. Resolve appends the method name to
                // it, e.g. BaseUrl + "sum".
                BaseUrl = "http://127.0.0.1:" + port + "/";
                _listener.Prefixes.Add(BaseUrl);
                _listener.Start();
                // The accept loop runs in the background, so requests can be sent as soon as the
                // constructor returns.
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // Throws once Dispose closes the listener, and the loop ends there.
                        // Checking IsListening alone would not end an await that is already
                        // pending.
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // Each request is answered on its own task. A delayed /slow reply therefore
                    // does not block the retry that arrives while it waits.
                    var _ = Task.Run(() => Answer(context));
                }
            }

            private async Task Answer(HttpListenerContext context)
            {
                try
                {
                    // The count is taken first, so on /slow only the first attempt (number 1) is
                    // delayed and the retry (number 2) is answered at once. Because every path
                    // counts, /slow must be the first request sent to a fresh server.
                    var number = Interlocked.Increment(ref Requests);
                    var path = context.Request.Url.AbsolutePath;
                    // Every path parses the body as JSON, so each request must post an object.
                    // /fail ignores a and b.
                    var request = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                    if (path == "/slow" && number == 1)
                    {
                        await Task.Delay(3000);
                    }
                    // With a=2 and b=3 this gives {"data":{"sum":5},"error":0}. /fail gives
                    // {"error":-705} with no data.
                    var reply = path == "/fail"
                        ? JsonConvert.SerializeObject(new { error = -705 })
                        : JsonConvert.SerializeObject(new { data = new { sum = (int)request["a"] + (int)request["b"] }, error = 0 });
                    var bytes = Encoding.UTF8.GetBytes(reply);
                    // Compresses only if the client advertised deflate. A missing header becomes
                    // an empty string, so Contains does not throw.
                    if ((context.Request.Headers["Accept-Encoding"] ?? "").Contains("deflate"))
                    {
                        var compressed = new MemoryStream();
                        // Disposing the compressor before ToArray flushes its last output into the
                        // MemoryStream. Reading the bytes inside the using block could return them
                        // incomplete.
                        using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal))
                        {
                            zlib.Write(bytes, 0, bytes.Length);
                        }
                        bytes = compressed.ToArray();
                        context.Response.AddHeader("Content-Encoding", "deflate");
                        Interlocked.Increment(ref Deflated);
                    }
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Close sends the response and ends the request. Without it the client would
                    // wait until its timeout.
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The client gave up on a slow reply, or the server was closed.
                }
            }

            public void Dispose()
            {
                // Makes the pending GetContextAsync in Serve throw, which ends its loop.
                _listener.Close();
            }
        }

        /// <summary>
        /// The game's side of ApiCommunication: JSON DTOs in an {data, error} envelope, addresses below the
        /// stand-in's base URL, settings with one retry after a 500 ms slice, a connected network.
        /// </summary>
        private sealed class GameApi : IServerCommunicator, IDtoFormatter, IApiUriResolver, IClientHttpSettings, INetworkStatusMonitor
        {
            private readonly string _baseUrl;

            public GameApi(string baseUrl)
            {
                _baseUrl = baseUrl;
            }

            public string Name
            {
                get { return "game"; }
            }

            /// <summary>
            /// Deserializes the body into Envelope&lt;T&gt;, throws on a nonzero error and
            /// otherwise wraps data. The error test expects the caller to see this as
            /// ApiResponseException carrying -705.
            /// </summary>
            public UniformResponse<T> ProcessResponse<T>(Func<Type, object> responseDataDelegate)
            {
                var envelope = (Envelope<T>)responseDataDelegate(typeof(Envelope<T>));
                if (envelope.error != 0)
                {
                    throw new InvalidOperationException("error reply");
                }
                return new UniformResponse<T>(envelope.data);
            }

            /// <summary>
            /// Returns only the error code, e.g. -705 from /fail, with no data.
            /// </summary>
            public UniformResponse<T> ProcessErrorResponse<T>(Func<Type, object> responseDataDelegate)
            {
                return new UniformResponse<T>(((Envelope<T>)responseDataDelegate(typeof(Envelope<T>))).error);
            }

            public object Deserialize(Type type, string strData)
            {
                return JsonConvert.DeserializeObject(strData, type);
            }

            /// <summary>
            /// Turns the anonymous object from MakeRequest's body delegate, e.g. new { a = 2, b = 3
            /// }, into UTF-8 JSON that the server parses.
            /// </summary>
            public byte[] Serialize(object dto)
            {
                return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dto));
            }

            public string Resolve(RpcAddress rpcAddress)
            {
                return _baseUrl + rpcAddress.RpcMethod;
            }

            public HttpSettings CoreHttpSettings
            {
                // A new settings object on each read. The first test expects compression to be on
                // so that the server deflates its reply and Deflated becomes 1.
                get { return new HttpSettings { IsCompressionEnabled = true }; }
            }

            public long[] MinimalResponseTimesInMs
            {
                get { return new long[] { 500 }; }
            }

            public long NetworkCheckIntervalMs
            {
                get { return 50; }
            }

            public NetworkStatus Status
            {
                // Always reports the network as connected, so no test depends on network state.
                get { return new NetworkStatus(true); }
            }

            /// <summary>
            /// Joins ApiCommunication as the app does: HttpService over clients with the decompressing handler,
            /// the request manager, and a conveyor with the retry step.
            /// </summary>
            public RequestConveyor CreateConveyor()
            {
                var handlerFactory = new DecompressingDelegatingHandlerFactory(new HttpSettingsProvider(this));
                // A new HttpClient for each call, built through the factory. With the proxy turned
                // off, loopback requests go straight to the local listener.
                var httpService = new HttpService(() => new HttpClient(handlerFactory.Create(new HttpClientHandler { UseProxy = false })));
                // GameApi is passed as both communicator and URI resolver to the request manager,
                // and as settings and network monitor to the retry step.
                return new RequestConveyor(new ApiRequestManager(this, httpService, this))
                {
                    Steps = new IRequestConveyorStep[] { new RepeatRequestConveyorStep(this, this) }
                };
            }
        }

        /// <summary>
        /// The reply arrives compressed (Deflated is 1) and still decodes to 2+3=5, so the client
        /// side must have inflated it.
        /// </summary>
        [Fact]
        public async Task RequestRoundTripInflatesDeflatedReply()
        {
            using (var server = new GameServer())
            {
                var api = new GameApi(server.BaseUrl);
                var address = new RpcAddress(api, "sum", RequestPlacement.Body);

                var reply = await api.CreateConveyor().MakeRequest<SumReply>(address, () => new { a = 2, b = 3 }, new RequestExecutionParams(true));

                Assert.Equal(5, reply.sum);
                Assert.Equal(1, server.Deflated);
            }
        }

        /// <summary>
        /// The 300 ms timeout expires while /slow holds the first request for 3 s. The retry is the
        /// second request and is answered at once, giving 4+5=9 and Requests 2.
        /// </summary>
        [Fact]
        public async Task TimedOutRequestIsRetried()
        {
            using (var server = new GameServer())
            {
                var api = new GameApi(server.BaseUrl);
                var address = new RpcAddress(api, "slow", RequestPlacement.Body).WithTimeout(TimeSpan.FromMilliseconds(300));

                var reply = await api.CreateConveyor().MakeRequest<SumReply>(address, () => new { a = 4, b = 5 }, new RequestExecutionParams(true));

                Assert.Equal(9, reply.sum);
                Assert.Equal(2, server.Requests);
            }
        }

        /// <summary>
        /// MakeRequest throws with the code and the requested URI. MakeRequestSafe, given -705 as
        /// allowed, instead returns an unsuccessful response carrying that code. Two calls make two
        /// requests, so an error reply is not retried.
        /// </summary>
        [Fact]
        public async Task ErrorCodeThrowsUnlessAllowed()
        {
            using (var server = new GameServer())
            {
                var api = new GameApi(server.BaseUrl);
                var conveyor = api.CreateConveyor();
                var address = new RpcAddress(api, "fail", RequestPlacement.Body);

                var ex = await Assert.ThrowsAsync<ApiResponseException>(() => conveyor.MakeRequest<SumReply>(address, () => new { a = 1, b = 1 }, new RequestExecutionParams(true)));
                var allowed = await conveyor.MakeRequestSafe<SumReply>(address, () => new { a = 1, b = 1 }, new RequestExecutionParams(true), -705);

                Assert.Equal(-705, ex.ErrorCode);
                Assert.EndsWith("/fail", ex.Uri);
                Assert.False(allowed.IsSuccessful);
                Assert.Equal(-705, allowed.ErrorCode);
                Assert.Equal(2, server.Requests);
            }
        }

        /// <summary>
        /// Feeds raw deflate data (no zlib header, hence WindowBits.Deflate) through a 1000-byte
        /// read buffer until Read returns 0.
        /// </summary>
        [Fact]
        public void InflateStreamReadsRawDeflateAcrossManyInputBuffers()
        {
            // The fixed seed gives the same data on every run. 40000 random numbers compress
            // poorly enough to pass the size check below.
            var random = new Random(7);
            var text = string.Join(" ", Enumerable.Range(0, 40000).Select(i => random.Next(1000).ToString()));
            var original = Encoding.ASCII.GetBytes(text);
            var compressed = new MemoryStream();
            // With leaveOpen set to true, disposing the DeflateStream writes out the data but
            // keeps compressed usable. Position is then reset so reading starts from the
            // beginning.
            using (var deflate = new DeflateStream(compressed, CompressionLevel.Optimal, true))
            {
                deflate.Write(original, 0, original.Length);
            }
            compressed.Position = 0;

            var inflated = new MemoryStream();
            using (var inflate = new InflateStream(compressed, WindowBits.Deflate))
            {
                var buffer = new byte[1000];
                int read;
                while ((read = inflate.Read(buffer, 0, buffer.Length)) > 0)
                {
                    inflated.Write(buffer, 0, read);
                }
            }

            // The compressed input is longer than four 4096-byte chunks, so the inflater has to
            // take in input several times.
            Assert.True(compressed.Length > 4 * 4096);
            Assert.Equal(original, inflated.ToArray());
        }
    }
}
