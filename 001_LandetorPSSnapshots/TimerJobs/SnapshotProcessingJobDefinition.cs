/*
 * A timer job that visits every site collection in every content web application. For each site
 * with saved connection settings, it queues new instances for schedules that are due and then
 * processes the scheduled instances. A failure in one site is logged to ULS and does not stop the
 * others.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Landetor.PS.Snapshots.TimerJobs
{
    /// <summary>
    /// Schedules and processes the snapshot instances of every site collection whose configuration database is set.
    /// </summary>
    public class SnapshotProcessingJobDefinition : SPJobDefinition
    {
        internal const string JOB_NAME = "Landetor Project Server Snapshots";

        /// <summary>
        /// SharePoint needs a parameterless constructor to rebuild the stored job definition.
        /// </summary>
        public SnapshotProcessingJobDefinition() { }

        public SnapshotProcessingJobDefinition(SPWebService vobjWebService, SPServer server)
            : base(JOB_NAME, vobjWebService, server, SPJobLockType.Job)
        {
            Title = JOB_NAME;
        }

        public override void Execute(Guid targetInstanceId)
        {
            base.Execute(targetInstanceId);

            foreach (SPWebApplication webApplication in SPWebService.ContentService.WebApplications)
            {
                foreach (SPSite site in webApplication.Sites)
                {
                    try
                    {
                        ConfigConnectionItem configConnectionItem = ConfigConnectionItem.Load(site);
                        if (configConnectionItem != null)
                        {
                            // Only the schedules whose next run has come queue new instances and move on
                            foreach (SnapshotSchedule snapshotSchedule in SnapshotManager.ListSnapshotSchedule(configConnectionItem))
                            {
                                // The comparison uses the server's local time, so NextRunDateTime
                                // must be stored on the same time basis.
                                if (snapshotSchedule.NextRunDateTime <= DateTime.Now)
                                {
                                    SnapshotManager.ScheduleNewSnapshotInstancesToProcess(configConnectionItem, snapshotSchedule.SnapshotScheduleUID);
                                }
                            }
                            // This runs for every configured site, even when no schedule was due.
                            SnapshotManager.ProcessScheduledSnapshotInstances(configConnectionItem, site);
                        }
                    }
                    catch (Exception exception)
                    {
                        ULSLoggingService.LogError(string.Format("Error processing the snapshots of site '{0}': {1}", site.Url, exception));
                    }
                    finally
                    {
                        // Each SPSite returned by the enumeration is disposed here, including when
                        // Load or processing throws.
                        site.Dispose();
                    }
                }
            }
        }
    }
}
