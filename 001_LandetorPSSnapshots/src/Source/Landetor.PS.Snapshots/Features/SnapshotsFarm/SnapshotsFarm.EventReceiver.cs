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
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                LicenseHelper.StartTrial();

                new SnapshotProcessingJobDefinition(SPWebService.ContentService, SPServer.Local) { Schedule = new SPHourlySchedule() }.Update();
            });
        }
    }
}
