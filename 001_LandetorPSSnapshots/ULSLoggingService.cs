/*
 * Writes trace messages to the SharePoint unified logging service under one diagnostics area with
 * three categories. ProvideAreas declares the area and its Information, Warning and Error
 * categories. Active creates one shared instance on first use against the local farm. LogMessage
 * and LogError look up a category by name in that area and write the message with a fixed event
 * ID.
 */
using System;
using Microsoft.SharePoint.Administration;
using System.Collections.Generic;
using Microsoft.SharePoint.Security;
using System.Security.Permissions;

namespace Landetor.PS.Snapshots
{
    public class ULSLoggingService : SPDiagnosticsServiceBase
    {
        public const string LOG_SERVICE_NAME = "Project Snapshots";
        public const string EVENT_SOURCE = "Project Snapshots";
        public const UInt32 EVENT_ID = 5056;
        public const string PROJECT_INFO = "Information";
        public const string PROJECT_WARNING = "Warning";
        public const string PROJECT_ERROR = "Error";

        /// <summary>
        /// The constructor is private, so instances come from Active, which binds the service to
        /// SPFarm.Local.
        /// </summary>
        private ULSLoggingService() : base (LOG_SERVICE_NAME, SPFarm.Local)
        { }

        private static ULSLoggingService activeLoggingService;
        
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            var areas = new List<SPDiagnosticsArea>
            {
                new SPDiagnosticsArea(
                    LOG_SERVICE_NAME,
                    new List<SPDiagnosticsCategory>
                    {
                        new SPDiagnosticsCategory(PROJECT_INFO, TraceSeverity.Verbose, EventSeverity.Information),
                        new SPDiagnosticsCategory(PROJECT_WARNING, TraceSeverity.Unexpected, EventSeverity.Warning),
                        new SPDiagnosticsCategory(PROJECT_ERROR, TraceSeverity.Unexpected, EventSeverity.Error)
                    })
            };

            return areas;
        }
                
        public static ULSLoggingService Active
        {
            get
            {
                if (activeLoggingService == null) //singleton pattern
                    activeLoggingService = new ULSLoggingService();
                return activeLoggingService;
            }
        }

        public static void LogMessage(string categoryName, string message)
        {
            // categoryName must be PROJECT_INFO, PROJECT_WARNING or PROJECT_ERROR, the names
            // registered in ProvideAreas; PROJECT_INFO writes at Verbose and the other two at
            // Unexpected.
            var category = Active.Areas[LOG_SERVICE_NAME].Categories[categoryName];
            Active.WriteTrace(EVENT_ID, category, categoryName == PROJECT_INFO ? TraceSeverity.Verbose : TraceSeverity.Unexpected, message);
        }

        public static void LogError(string message)
        {
            var category = Active.Areas[LOG_SERVICE_NAME].Categories[PROJECT_ERROR];
            // Same effect as LogMessage(PROJECT_ERROR, message), written at Unexpected severity.
            Active.WriteTrace(EVENT_ID, category, TraceSeverity.Unexpected, message);
        }
    }
}
