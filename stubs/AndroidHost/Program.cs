// Stand-in for the Android device's launcher: starts the app (Host) and feeds it the lines typed on stdin.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Xamarin.Forms.Internals;

namespace AndroidHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            SynchronizationContext.SetSynchronizationContext(PlatformHooks.MainContext);
            var host = new Host();
            Console.Write(host.Start());
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.Add("quit");
            }) { IsBackground = true }.Start();
            while (!host.Finished)
            {
                if (!lines.TryTake(out var input, 20))
                {
                    host.Idle();
                    continue;
                }
                Console.Write(host.Send(input));
                if (input.Trim() == "quit")
                    break;
            }
        }
    }
}
