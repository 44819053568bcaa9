using System.Net;
using System.Net.Sockets;
using Landetor.SPF.LicenseManager;
using SharePointHost;

namespace Landetor.Tests.Host
{
    /// <summary>One SharePoint host for the test run, started in this process on free ports, with this assembly
    /// registered as a SelvoBex product ("Landetor.Tests") in its farm.</summary>
    static class Host
    {
        public static readonly SharePointServer Server;
        public static readonly string CentralAdmin;
        public static readonly string Site;

        /// <summary>
        /// The static constructor runs once per application domain, so all test classes share this
        /// one host.
        /// </summary>
        static Host()
        {
            var caPort = FreePort();
            var sitePort = FreePort();
            Server = Program.Start(caPort, sitePort);
            // Registration must run inside the host's domain, because that is where its farm
            // lives.
            Server.Domain.DoCallBack(InFarm.RegisterProduct);
            CentralAdmin = "http://127.0.0.1:" + caPort;
            Site = "http://127.0.0.1:" + sitePort;
        }

        /// <summary>Code run in the host's application domain: not in Host, whose static constructor would start a host there too.</summary>
        static class InFarm
        {
            public static void RegisterProduct()
            {
                new SelvoBexProduct(typeof(Host).Assembly).RegisterSelvoBexProduct("1.0");
            }
        }

        /// <summary>
        /// Port 0 lets the operating system choose an unused port. The listener is stopped so the
        /// host can bind that port.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
