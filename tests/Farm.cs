using System;
using System.IO;
using System.Linq;
using Landetor.SPF.LicenseManager.Features.LicenseManagerFarm;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Landetor.Tests
{
    /// <summary>A new farm on the SharePoint stand-in, with the License Manager's feature activated as the host does.</summary>
    static class Farm
    {
        public static SPWeb New()
        {
            // The farm is static and shared, so each test starts by resetting it. This is also why
            // the assembly turns off parallel tests.
            SPFarm.Reset();
            new LicenseManagerFarmEventReceiver().FeatureActivated(new SPFeatureReceiverProperties());
            return SPAdministrationWebApplication.Local.Sites[0].OpenWeb();
        }

        public static T Job<T>() where T : SPJobDefinition
        {
            // Throws unless exactly one job of type T is registered.
            return SPFarm.Local.JobDefinitions.OfType<T>().Single();
        }
    }

    /// <summary>The SQL Server stand-in, started once for the test run on a free port with a new data folder.</summary>
    static class SqlServer
    {
        public const string Login = "snapshots", Password = "Snapshots-2026";
        /// <summary>
        /// Runs on first use of Address. Port 0 asks for a free port, whose number Start returns.
        /// </summary>
        public static readonly string Address = "127.0.0.1," + TdsServer.Start(0, Path.Combine(Path.GetTempPath(), "LandetorTests-" + Guid.NewGuid().ToString("N")), Login, Password);
    }
}
