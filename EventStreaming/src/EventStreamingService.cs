/*
 * Decides whether each event is sent and hands it to a dispatcher, after loading an events config
 * from a URL or from a cached copy. Until a config is set, SendEvent passes every event to the
 * dispatcher's Collect with no filtering. Variables set here are stored in the dispatcher's
 * formatter under its lock. The user_id variable also sets the bucket used for user-id range
 * sampling.
 */
using System.Threading.Tasks;
using System.Net.Http;
using System;
using System.IO;

namespace EventStreaming
{
    public class EventStreamingService : IEventStreaming
    {
        private const int MaxPercent = 100;
        private const string UserIdText = "user_id";
        private long _userIdSeed = 0;

        private readonly EventDispatcher _dispatcher;

        public EventStreamingService( EventDispatcher eventDispatcher )
        {
            EnableClientSegmentation = true;
            // Random.Next is non-negative, so by default Seed % 100 falls in 0..99 and fixes this
            // instance's sampling bucket.
            Seed = new Random().Next();
            _dispatcher = eventDispatcher;
        }

        /// <summary>
        /// Returns false for an empty string or when the parser yields null, leaving the current
        /// config unchanged.
        /// </summary>
        private bool ApplyConfig(string strConfig)
        {
            if ( !string.IsNullOrEmpty( strConfig ) )
            {
                var parser = new EventConfigParser();
                var config = parser.Parse( strConfig );

                if ( config != null )
                {
                    Configure(config);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any exception from the request, parsing or cache write is swallowed and reported as
        /// false. On success the cache stream is truncated and replaced with the downloaded text.
        /// </summary>
        private async Task<bool> ConfigureFromWeb(string configUrl, Stream cache, Func<HttpClient> createClient)
        {
            var success = false;
            try
            {
                string contents;
                using (var client = createClient())
                {
                    var response = await client.GetAsync(configUrl);
                    contents = await response.Content.ReadAsStringAsync();
                }
                success = ApplyConfig(contents);
                if (success && cache != null)
                {
                    var sw = new StreamWriter(cache);
                    cache.SetLength(0);
                    sw.WriteLine(contents);
                    sw.Flush();
                }
            }
            catch
            {

            }
            return success;
        }

        private bool ConfigureFromCache(Stream cache)
        {
            var success = false;
            try
            {
                var sr = new StreamReader(cache);
                var contents = sr.ReadToEnd();
                success = ApplyConfig(contents);
            }
            catch
            {

            }
            return success;
        }

        public async Task Configure(string configUrl, Stream cache, Func<HttpClient> createClient)
        {
            if (cache != null)
            {
                if (!cache.CanRead)
                    throw new Exception("Stream is not readable");
                if (!cache.CanWrite)
                    throw new Exception("Stream is not writeable");
            }

            var useCache = false;
            // Retries the download once a minute with no limit. On the first failure only, the
            // cached copy is tried, and if it applies the loop stops with no further download
            // attempt.
            while (!await ConfigureFromWeb(configUrl, cache, createClient))
            {
                if (!useCache && cache != null)
                {
                    useCache = true;
                    if (ConfigureFromCache(cache))
                        break;
                }

                await Task.Delay(TimeSpan.FromMinutes(1));
            }

            // The cache stream is disposed whichever way the loop ended.
            if (cache != null)
                cache.Dispose();
        }

        public long Seed { get; set; }
        public bool EnableClientSegmentation { get; set; }

        public TimeSpan DispatchPeriod
        {
            get { return _dispatcher.DispatchPeriod; }
            set { _dispatcher.DispatchPeriod = value; }
        }

        public int DispatchSize
        {
            get { return _dispatcher.DispatchSize; }
            set { _dispatcher.DispatchSize = value; }
        }

        public EventsConfig Config
        {
            get { return _conf; }
        }

        private EventsConfig _conf;

        public void Configure(EventsConfig conf)
        {
            _conf = conf;
            _dispatcher.Configure(conf);
        }

        public void SetVariable(string key, string value)
        {
            lock (_dispatcher.ModelFormatter.Lock)
                _dispatcher.ModelFormatter.Variables[key] = value;

            if (key == UserIdText)
            {
                // A value that does not parse leaves the bucket at 0. Otherwise it is reduced
                // modulo 100, e.g. "12345" gives 45, and a negative id keeps its sign, so "-7"
                // gives -7.
                long.TryParse(value, out _userIdSeed);
                _userIdSeed %= MaxPercent;
            }
        }

        public void SetVariable(string key, Func<string> valueGetter)
        {
            lock (_dispatcher.ModelFormatter.Lock)
                _dispatcher.ModelFormatter.DynamicVariables[key] = valueGetter;
        }

        public void ClearVariable(string key)
        {
            lock (_dispatcher.ModelFormatter.Lock)
            {
                _dispatcher.ModelFormatter.Variables.Remove(key);
                _dispatcher.ModelFormatter.DynamicVariables.Remove(key);
            }
        }

        public void SendEvent( ESEventBase e )
        {
            // Without a config the event goes to Collect with no Condition check.
            if ( _conf == null ) {
                _dispatcher.Collect( e );
                return;
            }

            var info = _conf.Get( e );
            // Condition is checked here and is also handed to the dispatcher.
            if (Condition(info))
                _dispatcher.SendEvent( e, info, _conf, Condition ) ;
        }

        private bool Condition( EventInfo i )
        {
            // Events with no EventInfo are dropped even when segmentation is disabled.
            if ( i == null )
                return false;

            if ( !EnableClientSegmentation )
                return true;

            var uidRange = i.UserIdRange;
            // Percent sampling: Seed 1234 gives bucket 34, which passes when GetPercent returns 34
            // or more.
            if ( uidRange == null )
                return Seed % MaxPercent <= i.GetPercent( _conf ) ;

            // With a range set, the user-id bucket must lie within min..max inclusive.
            return _userIdSeed >= uidRange.min && _userIdSeed <= uidRange.max;
        }

        public void NotifyAppIsClosing()
        {
            _dispatcher.NotifyAppIsClosing();
        }
    }
}
