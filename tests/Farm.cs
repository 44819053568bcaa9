using System.Linq;
using Landetor.SPF.LicenseManager.Features.LicenseManagerFarm;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Landetor.Tests
{
    /// <summary>A new farm on the SharePoint stand-in, with the License Manager's feature activated as the host does.</summary>
    static class Farm
    {
        public static SPWeb New()
        {
            SPFarm.Reset();
            new LicenseManagerFarmEventReceiver().FeatureActivated(new SPFeatureReceiverProperties());
            return SPAdministrationWebApplication.Local.Sites[0].OpenWeb();
        }

        public static T Job<T>() where T : SPJobDefinition
        {
            return SPFarm.Local.JobDefinitions.OfType<T>().Single();
        }
    }
}
