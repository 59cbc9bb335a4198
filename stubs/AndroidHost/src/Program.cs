// The host program (no Android runs here): launches the app as Android does and runs it until
// Ctrl+C. Usage: AndroidHost [data-uri]
using System;
using System.IO;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "AndroidHost", Host.PackageName);
            var host = new Host(dataDir, Path.Combine(AppContext.BaseDirectory, "Assets"));
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                host.Stop();
            };
            Console.WriteLine("Data folder: " + dataDir);
            host.Launch(args.Length > 0 ? args[0] : null);
            host.Run();
            host.Close();
            return 0;
        }
    }
}
