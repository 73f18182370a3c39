// Starts the stand-in for the outside servers (ServicesServer) from the command line:
// Services <folder> [port]; the folder may come from RACCOON_SERVICES_FOLDER instead, the port
// defaults to 8090. It answers until Ctrl+C.
using System;
using System.Threading;

namespace RaccoonServices
{
    public static class Program
    {
        private const string FolderVariable = "RACCOON_SERVICES_FOLDER";
        private const int DefaultPort = 8090;

        public static int Main(string[] args)
        {
            var folder = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable(FolderVariable);
            if (string.IsNullOrEmpty(folder))
            {
                Console.Error.WriteLine("Usage: Services <folder> [port]  (or set " + FolderVariable + ")");
                return 2;
            }
            var port = args.Length > 1 ? int.Parse(args[1]) : DefaultPort;

            using (var server = new ServicesServer(folder, port).Start())
            {
                Console.WriteLine("Serving {0} at {1}", server.Folder, server.Url);
                Console.WriteLine("Point the app at it with RACCOON_SERVICES_URL={0}", server.Url);
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.Wait();
            }
            return 0;
        }
    }
}
