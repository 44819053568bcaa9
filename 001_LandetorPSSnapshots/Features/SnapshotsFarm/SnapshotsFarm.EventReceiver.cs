using System.Linq;
using Landetor.PS.Snapshots.Licensing;
using Landetor.PS.Snapshots.TimerJobs;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Landetor.PS.Snapshots.Features.SnapshotsFarm
{
    /// <summary>
    /// The product's farm feature: starts the trial (on its first activation) and installs the snapshot timer job.
    /// </summary>
    public class SnapshotsFarmEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Elevated so that the trial start and the job changes run as the application pool
            // account.
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                LicenseHelper.StartTrial();

                // A job left by an earlier activation is replaced, not saved a second time
                foreach (SPJobDefinition job in SPWebService.ContentService.JobDefinitions.Where(j => j.Name == SnapshotProcessingJobDefinition.JOB_NAME).ToList())
                {
                    job.Delete();
                }

                // One job, bound to the server running the activation, runs every hour.
                new SnapshotProcessingJobDefinition(SPWebService.ContentService, SPServer.Local) { Schedule = new SPHourlySchedule() }.Update();
            });
        }
    }
}
