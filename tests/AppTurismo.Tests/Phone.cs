using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AndroidHost;
using AppTurismo.Views;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppTurismo.Tests
{
    /// <summary>The app started through the head's MainActivity on the host, against a server stand-in on a free port.</summary>
    public sealed class Phone : IDisposable
    {
        public readonly int Port = FreePort();
        public CytaNiaServer.Server Server;
        public readonly Host Host = new Host();
        public string Screen;

        /// <summary>The page shown inside the burger menu's navigation page.</summary>
        public static Page Shown => ((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).CurrentPage;

        /// <summary>An element and, in tree order, every element under it.</summary>
        public static IEnumerable<Element> Descendants(Element element) => new[] { element }.Concat(element.LogicalChildren.SelectMany(Descendants));

        public Phone(bool serverUp = true)
        {
            // Set before the host starts, so the app started below points at this phone's server,
            // whether or not it is up yet.
            Environment.SetEnvironmentVariable("CYTANIA_SERVER_URL", "http://127.0.0.1:" + Port + "/");
            if (serverUp)
                StartServer();
            Screen = Host.Start();
            AwaitSplash();
        }

        /// <summary>The splash video plays on the loading page until its end (or an error alert).</summary>
        public void AwaitSplash()
        {
            // At most 100 polls of 100 ms, about 10 s; it ends early once the loading page is
            // replaced or an alert shows.
            for (var i = 0; i < 100 && Application.Current.MainPage is LoadingPage && !Screen.Contains("[alert]"); i++)
            {
                Thread.Sleep(100);
                Screen = Host.Send("");
            }
        }

        public void StartServer() => Server = CytaNiaServer.Server.Start(Port, Path.Combine(AppContext.BaseDirectory, "data"));

        public string Send(string line) => Screen = Host.Send(line);

        /// <summary>
        /// Server stays null when started with serverUp false and StartServer never called.
        /// </summary>
        public void Dispose() => Server?.Dispose();

        static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port; the listener is stopped so the
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
