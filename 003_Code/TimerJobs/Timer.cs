/*
 * Defines three SharePoint timer jobs for SelvoBex licensing. The license-check job walks the
 * farm's servers and registers each through SelvoBexServer. It queues a one-time statistics job on
 * each server whose role is not Invalid, Search or Custom, then unregisters listed servers no
 * longer in the farm and logs core consumption per product and per server. The statistics job runs
 * on its target server and registers that server with its own processor count. The notification
 * job loads SelvoBexSettings and emails the configured recipients about licenses that have expired
 * or fall inside the configured warning window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Landetor.SPF.LicenseManager.Class.Utilities;

namespace Landetor.SPF.LicenseManager.TimerJobs
{
    /// <summary>
    /// Uses SPJobLockType.Job, so only one server runs it at a time. A run first sweeps server
    /// registration and then logs consumption.
    /// </summary>
    public class LandetorLicenseCheckSchedulerJobDefinition : SPJobDefinition
    {
        internal string mJobName;


        /// <summary>
        /// SharePoint needs a parameterless constructor to rebuild persisted job definitions; this
        /// one only sets the name.
        /// </summary>
        public LandetorLicenseCheckSchedulerJobDefinition() { mJobName = ResourceManager.GetLocalizedString("JobSchedulerService_JobName"); }

        public LandetorLicenseCheckSchedulerJobDefinition(SPWebService vobjWebService, SPServer server)
            : base(ResourceManager.GetLocalizedString("JobSchedulerService_JobName"), vobjWebService, server, SPJobLockType.Job)
        {
            mJobName = ResourceManager.GetLocalizedString("JobSchedulerService_JobName");
            Title = mJobName;
        }

        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        public override void Execute(Guid targetInstanceId)
        {
            base.Execute(targetInstanceId);

            // Registration runs first, so LogConsumption reads a server list that already reflects
            // this pass.
            UpdateServerStatistics();
            LogConsumption();
        }

        private void UpdateServerStatistics()
        {
            // Collects each farm server name, used after the loop to find listed servers that are
            // no longer in the farm.
            Dictionary<string, string> objServerRegisteredList = new Dictionary<string, string>();
            SelvoBexServer objServer = null;

            foreach (SPServer globServer in SPFarm.Local.Servers)
            {
                objServerRegisteredList.Add(globServer.Name, globServer.Name);
                try
                {
                    // Only the server running this job can read its own core count from
                    // Environment.ProcessorCount. Other servers are registered with 0, and their
                    // own statistics job supplies the real count.
                    if (globServer.Name.ToLower() == Server.Name.ToLower())
                    {
                        objServer = new SelvoBexServer(globServer.Name, System.Environment.ProcessorCount, globServer.Role);
                    }
                    else
                    {
                        objServer = new SelvoBexServer(globServer.Name, 0, globServer.Role);
                    }
                    
                    // A failure for one server is caught below and logged, and the loop goes on
                    // with the next server.
                    objServer.EnsureServerRegistration();
                    
                    // Servers with these three roles get no statistics job, so no job registers
                    // them again with their own processor count.
                    if (globServer.Role != SPServerRole.Invalid && globServer.Role != SPServerRole.Search && globServer.Role != SPServerRole.Custom)
                    {
                        ULSLoggingService.LogMessage("Information", string.Format("Scheduling SelvoBex server statistics update Job on Server '{0}' (Role = '{1}')", globServer.Name, globServer.Role.ToString()));
                        var lobjJob = new LandetorServerStatisticsUpdateJobDefinition(Guid.NewGuid(), Service, globServer);
                        // A one-time schedule at the current time runs the job once, as soon as
                        // the timer service picks it up. Each job gets a new Guid in its name, so
                        // repeated sweeps create separate definitions.
                        var schedule = new SPOneTimeSchedule(DateTime.Now);
                        lobjJob.Schedule = schedule;
                        lobjJob.Update();
                    }
                    else
                    {
                        // We exculde spServerRole.invalid servers to allow for them to be port of a farm configuration for other servers in the farm
                        ULSLoggingService.LogMessage("Information", string.Format("Excluding Server '{0}' with Role = '{1}' from server statistics update checks", globServer.Name, globServer.Role.ToString())); 
                    }
                }
                catch (Exception exception)
                {
                    ULSLoggingService.LogError(new System.ApplicationException(string.Format("Error registering Server '{0}'", globServer.Name), exception));
                }
            }

            // Second pass: each server already in the server list is checked against the farm
            // names collected above.
            var objExistingServerList = SelvoBexServer.ListServers();
            string strServerName = string.Empty;
            objServer = null;

            foreach (SPListItem listItem in objExistingServerList)
            {
                strServerName = System.Convert.ToString(listItem[SPBuiltInFieldId.Title]);
                try
                {
                    objServer = new SelvoBexServer(listItem);

                    // The dictionary uses the default case-sensitive comparer, so a listed name
                    // must match the farm name exactly to be kept.
                    if (!objServerRegisteredList.ContainsKey(strServerName))
                    {
                        objServer.EnsureServerUnRegistered();
                    }
                }
                catch (Exception exception)
                {
                    ULSLoggingService.LogError(new System.ApplicationException(string.Format("Error unregistering Server '{0}'", strServerName), exception));
                }
            }
        }

        /// <summary>
        /// Logs one consumption entry per product for each server that is listed active and whose
        /// role is not Invalid, reading core count and role from the server list items. An error
        /// for one pair is logged through the license object when one exists, and the loops go on.
        /// An error outside the inner try, such as while listing, is logged and rethrown so the job
        /// run fails.
        /// </summary>
        private void LogConsumption()
        {
            SelvoBexLicense objResource = null;
            try
            {
                var productList = SelvoBexProduct.ListProducts();
                var serverList = SelvoBexServer.ListActiveServers();
                // Core count charged for Search and Custom servers in place of their listed count.
                int virtualServerCoreCount = 1;

                foreach (SPListItem product in productList)
                {
                    foreach (SPListItem server in serverList)
                    {
                        var productName = System.Convert.ToString(product[SPBuiltInFieldId.Title]);
                        var serverName = System.Convert.ToString(server[SPBuiltInFieldId.Title]);
                        // Both values come from list fields; the role is stored as the enum's
                        // integer value and cast back.
                        var coreCount = System.Convert.ToInt32(server["LogicalCPUCoreCount"]);
                        var serverRole = (SPServerRole)System.Convert.ToInt32(server["ServerRoleEnumInt"]);
                        
                        if (serverRole != SPServerRole.Invalid)
                        {
                            // e.g. a Custom server listed with 8 cores is logged as 1 core.
                            if (serverRole == SPServerRole.Search || serverRole == SPServerRole.Custom)
                            {
                                // Assume that search servers can be treated like servers with 1 licensed core
                                coreCount = virtualServerCoreCount;
                            }

                            // The ServerIsActive field is checked again for each item before
                            // anything is logged.
                            if (System.Convert.ToBoolean(server["ServerIsActive"]))
                            {
                                try
                                {
                                    // Write server consumption to log
                                    objResource = new SelvoBexLicense(productName);
                                    objResource.LogProductConsumption(serverName, coreCount);
                                }
                                catch (Exception exception)
                                {
                                    // Falls back to ULS logging when no license object has been
                                    // created yet.
                                    if (objResource != null)
                                    {
                                        objResource.LogError(exception);
                                    }
                                    else
                                    {
                                        ULSLoggingService.LogError(exception);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ULSLoggingService.LogError(exception);
                throw exception;
            }
        }
    }

    /// <summary>
    /// When expiry notifications are enabled, sends one mail per product whose license has expired
    /// or expires within the configured number of days. Uses a job-level lock like the
    /// license-check job.
    /// </summary>
    public class LandetorLicenseNotificationJobDefinition : SPJobDefinition
    {
        #region Constants
        /// <summary>
        /// Extra recipient, added only when SendSelvoBexExpiryNotification is set.
        /// </summary>
        private const string mSELVOBEX_INFO_EMAIL_ADDRESS = "info@vendor.example";
        #endregion

        internal string mJobName;

        public LandetorLicenseNotificationJobDefinition() { mJobName = ResourceManager.GetLocalizedString("LicenseNotificationService_JobName"); }
        

        public LandetorLicenseNotificationJobDefinition(SPWebService vobjWebService, SPServer server)
            : base(ResourceManager.GetLocalizedString("LicenseNotificationService_JobName"), vobjWebService, server, SPJobLockType.Job)
        {
            mJobName = ResourceManager.GetLocalizedString("LicenseNotificationService_JobName");
            Title = mJobName;
        }

        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        public override void Execute(Guid targetInstanceId)
        {
            base.Execute(targetInstanceId);

            var settings = SelvoBexSettings.Load();
            // With notifications off, the job does nothing.
            if (settings.SendExpiryNotifications == true)
            {
                // Stays empty when the vendor copy is off, and is passed to SendEmail as the
                // additional address.
                string strAdditionalAddress = string.Empty;
                if (settings.SendSelvoBexExpiryNotification == true)
                {
                    strAdditionalAddress = mSELVOBEX_INFO_EMAIL_ADDRESS;
                }

                var productList = SelvoBexProduct.ListProducts();
                SelvoBexLicense license = null;

                foreach (SPListItem product in productList)
                {
                    license = new SelvoBexLicense(System.Convert.ToString(product[SPBuiltInFieldId.Title]));

                    DateTime expiryDate;

                    // A trial's expiry is now plus its remaining days. Every other state,
                    // TrialExpired included, uses the estimated subscription expiry.
                    if (license.GetLicenseState() == LicenseState.TrialLicense)
                    {
                        expiryDate = DateTime.Now.AddDays(license.TrialDaysRemaining());
                    }
                    else
                    {
                        expiryDate = license.EstimateSubscriptionExpiryDate();
                    }

                    // Nothing here records that a mail was sent, so an expired license is reported
                    // again on each run.
                    if (DateTime.Now >= expiryDate)
                    {
                        // Send expiry notification email
                        EmailHelper.SendEmail(settings.ExpiryNotificationRecipients, strAdditionalAddress,
                            "SelvoBex License Expiry Notification",
                            string.Format("License for '{0}' has expired", System.Convert.ToString(product["Description"])),
                            false,
                            settings.NotificationFromAddress,
                            settings.ReplyAddress);
                    }
                    else if (DateTime.Now >= expiryDate.AddDays(settings.DaysBeforeExpiryToNotify * -1))
                    {
                        // TimeSpan.Days truncates: with a 14 day window and expiry 3.8 days away,
                        // the window test passes and the mail says 3 days.
                        var daysTillExpiry = expiryDate - DateTime.Now;

                        // Send expiry notification email
                        EmailHelper.SendEmail(settings.ExpiryNotificationRecipients, strAdditionalAddress, 
                            "SelvoBex License Expiry Notification", 
                            string.Format("License for '{0}' expires in {1} days", System.Convert.ToString(product["Description"]), daysTillExpiry.Days),
                            false,
                            settings.NotificationFromAddress,
                            settings.ReplyAddress);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Has no job lock, so each queued instance runs on its own target server. The license-check
    /// job creates one per eligible server, each with a unique name.
    /// </summary>
    public class LandetorServerStatisticsUpdateJobDefinition : SPJobDefinition
    {
        internal string mJobName;
        /// <summary>
        /// Static lock that serialises Execute calls within one process, so instances landing in
        /// the same timer process register one at a time.
        /// </summary>
        private static object methodLock = new object();
        public LandetorServerStatisticsUpdateJobDefinition(){}

        public LandetorServerStatisticsUpdateJobDefinition(Guid jobInstanceID, SPService service, SPServer server)
            : base(string.Format("{0}-{1}", ResourceManager.GetLocalizedString("ServerStatisticsUpdateJobDefinition_JobName"), jobInstanceID), service, server, SPJobLockType.None)
        {
            mJobName = string.Format("{0}-{1}", ResourceManager.GetLocalizedString("ServerStatisticsUpdateJobDefinition_JobName"), jobInstanceID);
            Title = mJobName;
        }

        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        public override void Execute(Guid targetInstanceId)
        {
            lock (methodLock)
            {
                base.Execute(targetInstanceId);

                try
                {
                    // Uses this server's own processor count, which the sweep passed as 0 for
                    // servers other than the one it ran on.
                    var productServer = new SelvoBexServer(Server.Name, System.Environment.ProcessorCount, Server.Role);
                    productServer.EnsureServerRegistration();
                }
                catch (Exception exception)
                {
                    // Failures are logged with the server name and not rethrown, so the run ends
                    // normally.
                    ULSLoggingService.LogError(new System.ApplicationException(string.Format("Error updating server statistics for server '{0}'", Server.Name), exception));
                }
            }
        }
    }
}
