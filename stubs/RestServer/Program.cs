// Stand-in for the REST server the add-in talks to: the console entry point.
// Usage: RestServer.exe [port]   (default 18081). Serves http://127.0.0.1:<port>/rest/...
// from data.xml beside the executable, logs one line per request, runs until killed.
using System;
using System.IO;
using System.Net;

namespace RestServer
{
    static class Program
    {
        public const int DefaultPort = 18081;

        static int Main(string[] args)
        {
            int port = DefaultPort;
            if (args.Length > 0 && (!int.TryParse(args[0], out port) || port <= 0 || port > 65535))
            {
                Console.Error.WriteLine("usage: RestServer.exe [port]");
                return 2;
            }

            string dataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml");
            DataSet data;
            try
            {
                data = DataSet.Load(dataPath);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"cannot load {dataPath}: {ex.Message}");
                return 1;
            }

            var api = new RestApi(data);
            var server = new HttpServer(IPAddress.Loopback, port, api.Handle);
            try
            {
                server.Start();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"cannot listen on 127.0.0.1:{port}: {ex.Message}");
                return 1;
            }
            Log.Line($"data set {dataPath}: {data.Summary()}");
            Log.Line($"listening on http://127.0.0.1:{port}/");
            server.AcceptLoop(); // never returns; stdin is never read, so a closed stdin does not matter
            return 0;
        }
    }

    static class Log
    {
        static readonly object gate = new object();

        public static void Line(string text)
        {
            lock (gate)
            {
                Console.Out.WriteLine(text);
                Console.Out.Flush();
            }
        }
    }
}
