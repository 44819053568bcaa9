// Stand-in for starting the SharePoint servers: SharePointHost.exe [centralAdminPort [sitePort]]
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Hosting;
using SqlServerStandIn;

namespace SharePointHost
{
    public static class Program
    {
        static void Main(string[] args)
        {
            var caPort = args.Length > 0 ? int.Parse(args[0]) : 8016;
            var sitePort = args.Length > 1 ? int.Parse(args[1]) : 8080;
            Start(caPort, sitePort);
            var settings = ConfigurationManager.AppSettings;
            var sqlPort = TdsServer.Start(int.Parse(settings["SqlServerPort"]), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings["SqlServerDataFolder"]),
                settings["SqlServerLogin"], settings["SqlServerPassword"]);
            Console.WriteLine("SQL Server: 127.0.0.1,{0} (login {1})", sqlPort, settings["SqlServerLogin"]);
            Console.WriteLine("Central Administration: http://127.0.0.1:{0}/applications.aspx", caPort);
            Console.WriteLine("Site collection: http://127.0.0.1:{0}/", sitePort);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Creates the ASP.NET application on the web root (this program's folder, its assemblies copied to
        /// the web root's bin, where ASP.NET loads them from) and starts the farm in it.</summary>
        public static SharePointServer Start(int caPort, int sitePort)
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(root, "bin"));
            foreach (var file in Directory.GetFiles(root, "*.dll").Concat(Directory.GetFiles(root, "*.exe")))
            {
                File.Copy(file, Path.Combine(root, "bin", Path.GetFileName(file)), true);
            }
            var server = (SharePointServer)ApplicationHost.CreateApplicationHost(typeof(SharePointServer), "/", root);
            server.Start(caPort, sitePort);
            return server;
        }
    }
}
