/*
 * On activation, runs elevated to ensure the License Manager lists in the first site collection of
 * Central Administration and to register two daily timer jobs on the administration service. On
 * deactivation, deletes every job of those two types.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Landetor.SPF.LicenseManager.TimerJobs;

namespace Landetor.SPF.LicenseManager.Features.LicenseManagerFarm
{
    /// <summary>
    /// The License Manager's farm feature: creates its lists in Central Administration and installs its timer jobs.
    /// </summary>
    public class LicenseManagerFarmEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                // The site collection is disposed by the using block as soon as the lists are
                // ensured.
                using (var site = SPAdministrationWebApplication.Local.Sites[0])
                {
                    ActivationHelper.EnsureLicenseManagerLists(site);
                }

                // Update saves each job with its daily schedule in the farm configuration.
                new LandetorLicenseCheckSchedulerJobDefinition(SPWebService.AdministrationService, SPServer.Local) { Schedule = new SPDailySchedule() }.Update();
                new LandetorLicenseNotificationJobDefinition(SPWebService.AdministrationService, SPServer.Local) { Schedule = new SPDailySchedule() }.Update();
            });
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                // ToList takes a copy first, so deleting jobs does not change the collection that
                // is being enumerated.
                foreach (var job in SPWebService.AdministrationService.JobDefinitions.Where(j => j is LandetorLicenseCheckSchedulerJobDefinition || j is LandetorLicenseNotificationJobDefinition).ToList())
                {
                    job.Delete();
                }
            });
        }
    }
}
