// Stand-in for the CytaNia back end: the command line host of Server (port from args[0], default 5080).
using System;
using System.IO;
using System.Threading;

namespace CytaNiaServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            using (Server server = Server.Start(port, Path.Combine(AppContext.BaseDirectory, "data")))
            using (ManualResetEventSlim stop = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                Console.WriteLine("CytaNia server listening on " + server.Url + " (Ctrl+C to stop)");
                stop.Wait();
            }
        }
    }
}
