/*
 * Maps a fixed set of resource names to English texts through one switch, with no resource files
 * and no lookup by culture. A name outside the set throws ApplicationException, so a caller
 * passing a new name needs a matching case here first.
 */
using System;

namespace Landetor.SPF.LicenseManager
{
    /// <summary>
    /// Contains resource strings.
    /// </summary>
    internal static class ResourceManager
    {
        /// <summary>
        /// Retrieves the specified resource string.
        /// </summary>
        public static string GetLocalizedString(string vstrResourceName)
        {
            switch (vstrResourceName)
            {
                case "Message_PropertyMissing":
                    // Composite format string: callers fill {0} with the property name through
                    // String.Format.
                    return "Property Name '{0}' does not exist.";
                case "Message_SelectLicense":
                    return "Please select a License file (example.lic)";
                case "Message_LicenseInstalled":
                    return "License has been installed";
                case "Message_TrialExtended":
                    return "Trial has been extended";
                case "Message_LicenseInvalidOrError":
                    return "The License file is not valid or there was an error installing the license";
                case "JobSchedulerService_JobName":
                    return "SelvoBex License Check Scheduler";
                case "LicenseNotificationService_JobName":
                    return "SelvoBex License Expiry Notification";
                case "ServerStatisticsUpdateJobDefinition_JobName":
                    return "SelvoBex Server Statistics Update";
                default:
                    // A null name also lands here, since no case matches it, and String.Format
                    // then shows it as an empty name.
                    throw new ApplicationException(String.Format("Unknown resource element '{0}' defined!", vstrResourceName));
            }
        }
    }
}
