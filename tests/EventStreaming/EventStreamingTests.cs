/*
 * Tests EventStreamingService against Collector, a local HttpListener that serves the config and
 * records posted batches. The service loads its config from /config, in which {collector} is
 * replaced by the collect URL. It fills each event's fields from base_info, the matching event
 * entry and SetVariable values named with #. It filters by user id range and percent, batches by
 * DispatchSize, and resends a refused batch on a later dispatch tick. Tests wait on
 * Collector.NextBatch, which gives up after 10 seconds.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EventStreaming;
using EventStreaming.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EventStreamingTests
{
    public class EventStreamingTests
    {
        private class TestEvent : ESEventBase
        {
            /// <summary>
            /// The public bet field appears as "bet" in each posted event.
            /// </summary>
            public long bet;

            public TestEvent( string eventType, long bet ) : base( eventType )
            {
                this.bet = bet;
            }
        }

        /// <summary>
        /// Stand-in of the config server and the event collector on 127.0.0.1: GET /config gives
        /// the config, POST /collect records the batch and answers with the status it is given.
        /// </summary>
        private sealed class Collector : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly Func<int, HttpStatusCode> _status;
            private readonly string _config;
            private int _posts;
            public readonly BlockingCollection<JArray> Batches = new BlockingCollection<JArray>();
            public readonly string BaseUrl;

            public Collector( string configTemplate, Func<int, HttpStatusCode> status )
            {
                // Port 0 lets the OS choose a free loopback port. The probe is stopped so
                // HttpListener can bind that port.
                var probe = new TcpListener( IPAddress.Loopback, 0 );
                probe.Start();
                var port = ( (IPEndPoint)probe.LocalEndpoint ).Port;
                probe.Stop();
                // HttpListener prefixes must end with a slash.
                BaseUrl = "http://127.0.0.1:" + port + "/";
                _config = configTemplate.Replace( "{collector}", BaseUrl + "collect" );
                _status = status;
                _listener.Prefixes.Add( BaseUrl );
                _listener.Start();
                // Serve runs on the thread pool without being awaited and keeps answering until
                // the listener is closed.
                Task.Run( Serve );
            }

            private async Task Serve()
            {
                while ( _listener.IsListening )
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch
                    {
                        // GetContextAsync throws once Dispose closes the listener, which ends the
                        // loop.
                        return;
                    }
                    var response = context.Response;
                    // Any path other than /config is treated as a posted batch.
                    if ( context.Request.Url.AbsolutePath == "/config" )
                    {
                        var bytes = Encoding.UTF8.GetBytes( _config );
                        response.OutputStream.Write( bytes, 0, bytes.Length );
                    }
                    else
                    {
                        string body;
                        using ( var reader = new StreamReader( context.Request.InputStream ) )
                            body = reader.ReadToEnd();
                        // _posts numbers the POSTs from 1, so the status function can refuse a
                        // given attempt; the refusal test answers 500 to post 1 and 200 to post 2.
                        response.StatusCode = (int)_status( Interlocked.Increment( ref _posts ) );
                        // Only accepted batches are recorded, so a refused one never reaches
                        // NextBatch.
                        if ( response.StatusCode == 200 )
                            Batches.Add( JArray.Parse( body ) );
                    }
                    response.Close();
                }
            }

            public JArray NextBatch()
            {
                JArray batch;
                Assert.True( Batches.TryTake( out batch, TimeSpan.FromSeconds( 10 ) ), "no batch reached the collector" );
                return batch;
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        private static EventStreamingService CreateService()
        {
            var dispatcher = new EventDispatcher( new EventSender( new HttpClient() ), new EventModelFormatter(), null );
            return new EventStreamingService( dispatcher );
        }

        /// <summary>
        /// Values starting with # are filled by name from SetVariable; doubled quotes are the
        /// verbatim-string escape.
        /// </summary>
        private const string SpinConfig = @"{
            ""base_url"": ""{collector}"", ""version"": ""1"", ""base_percent"": 100,
            ""base_info"": { ""app"": ""wild_luck"", ""user"": ""#user_id"" },
            ""events"": [ { ""event_type"": ""spin"", ""event_group"": ""slots"", ""event_sub_group"": ""reels"", ""machine"": ""#machine"" } ] }";

        [Fact]
        public async Task EventBatchReachesItsCollector()
        {
            using ( var collector = new Collector( SpinConfig, n => HttpStatusCode.OK ) )
            {
                var service = CreateService();
                await service.Configure( collector.BaseUrl + "config", null, () => new HttpClient() );
                // With a size of 2, the two events below go out together as one batch.
                service.DispatchSize = 2;
                service.SetVariable( "user_id", "12345" );
                // A variable can be given as a function instead of a fixed string.
                service.SetVariable( "machine", () => "robin_hood" );

                service.SendEvent( new TestEvent( "spin", 100 ) );
                service.SendEvent( new TestEvent( "spin", 250 ) );

                var batch = collector.NextBatch();
                Assert.Equal( 2, batch.Count );
                Assert.Equal( new[] { "100", "250" }, new[] { (string)batch[ 0 ][ "bet" ], (string)batch[ 1 ][ "bet" ] } );
                var first = (JObject)batch[ 0 ];
                Assert.Equal( "spin", (string)first[ "event_type" ] );
                Assert.Equal( "slots", (string)first[ "event_group" ] );
                Assert.Equal( "reels", (string)first[ "event_sub_group" ] );
                Assert.Equal( "wild_luck", (string)first[ "app" ] );
                Assert.Equal( "12345", (string)first[ "user" ] );
                Assert.Equal( "robin_hood", (string)first[ "machine" ] );
                // The percent setting does not appear as a field in the event.
                Assert.Null( first[ "Percent" ] );
            }
        }

        [Fact]
        public async Task OnlyEventsOfTheUsersSegmentAreSent()
        {
            const string config = @"{
                ""base_url"": ""{collector}"", ""base_percent"": 100,
                ""events"": [
                    { ""event_group"": ""g"", ""percent"": 3 },
                    { ""event_type"": ""in_range"", ""user_id_range"": { ""min"": 40, ""max"": 50 } },
                    { ""event_type"": ""out_of_range"", ""user_id_range"": { ""min"": 0, ""max"": 40 } },
                    { ""event_type"": ""grouped"", ""event_group"": ""g"", ""percent"": 20 },
                    { ""event_type"": ""low"", ""percent"": 40 } ] }";
            using ( var collector = new Collector( config, n => HttpStatusCode.OK ) )
            {
                var service = CreateService();
                await service.Configure( collector.BaseUrl + "config", null, () => new HttpClient() );
                // A fixed seed makes the percent filter give the same result on every run.
                service.Seed = 50;
                service.DispatchSize = 2;
                // The user id's last two digits (45) pick the id range; the seed (50) is compared
                // with the event's percent times its group's (20 * 3).
                service.SetVariable( "user_id", "12345" );

                // 45 is outside 0–40, so this event is dropped.
                service.SendEvent( new TestEvent( "out_of_range", 1 ) );
                // low's 40 is below the seed of 50, so it is dropped.
                service.SendEvent( new TestEvent( "low", 2 ) );
                service.SendEvent( new TestEvent( "in_range", 3 ) );
                // grouped has 20 × 3 = 60, above 50, so it is sent along with in_range and fills
                // the batch of two.
                service.SendEvent( new TestEvent( "grouped", 4 ) );

                var batch = collector.NextBatch();
                Assert.Equal( new[] { "in_range", "grouped" }, new[] { (string)batch[ 0 ][ "event_type" ], (string)batch[ 1 ][ "event_type" ] } );
            }
        }

        [Fact]
        public async Task RefusedBatchIsSentAgainOnTheNextTick()
        {
            // The first post is answered with 500, and every later one with 200.
            using ( var collector = new Collector( SpinConfig, n => n == 1 ? HttpStatusCode.InternalServerError : HttpStatusCode.OK ) )
            {
                var service = CreateService();
                await service.Configure( collector.BaseUrl + "config", null, () => new HttpClient() );
                service.SendEvent( new TestEvent( "spin", 7 ) );
                // A single event does not fill a batch, so it goes out on the 100 ms ticks. The
                // refused first send is retried as post 2, which is accepted.
                service.DispatchPeriod = TimeSpan.FromMilliseconds( 100 );

                var batch = collector.NextBatch();
                Assert.Single( batch );
                Assert.Equal( "7", (string)batch[ 0 ][ "bet" ] );
                // The period is set back to zero before the collector is disposed.
                service.DispatchPeriod = TimeSpan.Zero;
            }
        }
    }
}
