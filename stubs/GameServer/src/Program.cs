// Starts the game server stand-in (see Server) until Ctrl+C. Usage: GameServer <port>
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: GameServer <port>");
                return 1;
            }
            var server = new Server();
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
