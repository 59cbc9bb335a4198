// Starts the game server stand-in (see Server) until Ctrl+C.
// Usage: GameServer <port> [--min-version V] [--latest-version V] [--maintenance]
using System;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// Reads the port, then version and maintenance flags into the server's API, ignoring unknown
    /// ones, and serves until Ctrl+C stops it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: GameServer <port> [--min-version V] [--latest-version V] [--maintenance]");
                return 1;
            }
            var server = new Server();
            for (var i = 1; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--min-version":
                        server.Api.MinVersion = Version.Parse(args[++i]);
                        break;
                    case "--latest-version":
                        server.Api.LatestVersion = Version.Parse(args[++i]);
                        break;
                    case "--maintenance":
                        server.Api.Maintenance = true;
                        break;
                }
            }
            var stopped = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            server.Start(port);
            stopped.Wait();
            server.Stop();
            return 0;
        }
    }
}
