// Stands in for the e-signature server at PscOnlineESignBaseUrl: runs ESignServer until killed.
// Usage: mono ESignServer.exe [port] [apiKey]   (defaults 58382 and "esign-local-key")
using System;
using System.Threading;

namespace ESignServer
{
    public static class Program
    {
        public const int DefaultPort = 58382;
        public const string DefaultApiKey = "esign-local-key";

        public static int Main(string[] args)
        {
            int port = DefaultPort;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: ESignServer.exe [port] [apiKey]");
                return 2;
            }
            string apiKey = args.Length > 1 ? args[1] : DefaultApiKey;
            ESignServer server = new ESignServer("http://127.0.0.1:" + port + "/", apiKey);
            server.Start();
            Console.WriteLine("ESignServer listening on " + server.Prefix);
            ManualResetEvent dung = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                dung.Set();
            };
            dung.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
