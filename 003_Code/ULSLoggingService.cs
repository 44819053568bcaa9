/*
 * Registers a SharePoint diagnostics service with one area and three categories, and writes traces
 * through a single instance created on first use. LogMessage and LogError swallow every exception,
 * so logging never interrupts the caller. A category name other than the three registered ones
 * makes the message disappear without notice.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;

namespace Landetor.SPF.LicenseManager
{
    /// <summary>
    /// ULS Logging Service
    /// </summary>
    public class ULSLoggingService : SPDiagnosticsServiceBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        private ULSLoggingService()
            : base(LOG_SERVICE_NAME, SPFarm.Local)
        {
        }

        /// <summary>
        /// Set on the first read of Active and reused afterwards.
        /// </summary>
        private static ULSLoggingService activeLoggingService;
        /// <summary>
        /// Provide Event Source
        /// </summary>
        [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            // LogMessage and LogError look up this area and these category names. Information
            // traces at Verbose, while Warning and Error trace at Unexpected with matching event
            // severities.
            return new List<SPDiagnosticsArea>()
            {
                new SPDiagnosticsArea(EVENT_SOURCE, new List<SPDiagnosticsCategory>()
                {
                    new SPDiagnosticsCategory(PROJECT_INFO, TraceSeverity.Verbose, EventSeverity.Information),
                    new SPDiagnosticsCategory(PROJECT_WARNING, TraceSeverity.Unexpected, EventSeverity.Warning),
                    new SPDiagnosticsCategory(PROJECT_ERROR, TraceSeverity.Unexpected, EventSeverity.Error)
                })
            };
        }

        public const string LOG_SERVICE_NAME = "SelvoBex License Manager Logging Service";
        /// <summary>
        /// The active logging service
        /// </summary>
        public static ULSLoggingService Active
        {
            get
            {
                // Construction binds to SPFarm.Local, so the first log call needs the farm to be
                // reachable; any failure then ends in the callers' catch blocks.
                if (activeLoggingService == null)
                {
                    activeLoggingService = new ULSLoggingService();
                }

                return activeLoggingService;
            }
        }

        public const string EVENT_SOURCE = "SelvoBexLicenseManager";
        /// <summary>
        /// The event ID written with every trace from this class.
        /// </summary>
        public const uint EVENT_ID = 5052;

        public const string PROJECT_INFO = "Information";
        public const string PROJECT_WARNING = "Warning";
        public const string PROJECT_ERROR = "Error";

        /// <summary>
        /// Log an Informational Message (never throws: it is called from catch blocks)
        /// </summary>
        public static void LogMessage(string categoryName, string message)
        {
            try
            {
                // An unregistered category name makes the lookup or the write fail inside the try,
                // and the message is dropped.
                SPDiagnosticsCategory diagCategory = Active.Areas[EVENT_SOURCE].Categories[categoryName];
                // Always traced at Verbose, whatever category is passed, so a message in the
                // Warning category is still written at Verbose.
                Active.WriteTrace(EVENT_ID, diagCategory, TraceSeverity.Verbose, message);
            }
            catch
            {
            }
        }

        public static void LogError(Exception error)
        {
            try
            {
                SPDiagnosticsCategory diagCategory = Active.Areas[EVENT_SOURCE].Categories[PROJECT_ERROR];
                // Exception.ToString includes the stack trace and inner exceptions, written at
                // Unexpected severity.
                Active.WriteTrace(EVENT_ID, diagCategory, TraceSeverity.Unexpected, error.ToString());
            }
            catch
            {
            }
        }
    }
}
