/*
 * Stores and runs data snapshots for a SharePoint-hosted feature. It reads and writes credentials,
 * settings, logs, templates, data sets, indexes, storage targets, data sources, schedules and
 * instances in a configuration database through SnapshotDBDataContext. It also copies rows from an
 * OLE DB source into per-data-set tables in a SQL Server storage database. Every configuration
 * call opens its own context and, when ConfigConnectionItem.WindowsIntegratedSecurity is set,
 * wraps the work in Impersonator calls that a finally block undoes. Processing flows from schedule
 * to instance to template to data set: ScheduleNewSnapshotInstancesToProcess creates Scheduled
 * instances, ProcessScheduledSnapshotInstances picks up due ones and calls
 * CreateSnapshotForInstance, which calls CreateSnapshotForDataSet for each enabled data set, while
 * CreateSnapshotTable and CreateSnapshotTableIndex build the storage tables those inserts expect.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading;
using Landetor.PS.Snapshots.Licensing;

namespace Landetor.PS.Snapshots
{
    /// <summary>
    /// Has no fields and every member is static. Each database call opens and disposes its own
    /// context or connection, so calls share nothing except the databases themselves and the
    /// impersonation state held by Impersonator.
    /// </summary>
    public class SnapshotManager
    {
        #region Public Methods

        /// <summary>
        /// Loads the stored configuration connection for the site and proves it works by running
        /// TestConnection. When the test fails, or loading throws, the request is sent to
        /// SharePoint's error page. That page's link to the configuration connection page is built
        /// from SPContext.Current.Site rather than from the spSite argument, so this method needs a
        /// current SharePoint context.
        /// </summary>
        public static ConfigConnectionItem LoadAndTestConnection(SPSite spSite)
        {
            ConfigConnectionItem configConnectionItem;

            try
            {
                configConnectionItem = ConfigConnectionItem.Load(spSite);

                // TestConnection turns every failure into false instead of throwing, so a wrong
                // server, a missing database and bad credentials all lead to the same error page
                // and message.
                if (!TestConnection(configConnectionItem))
                {
                    SPUtility.TransferToErrorPage("Could not connect to Configuration database! Has it been setup?",
                                                  "Click here to setup the 'Configuration Database'",
                                                  Navigator.ConfigConnectionPage(SPContext.Current.Site));
                }

                return configConnectionItem;
            }
            catch
            {
                // Any exception raised in the try block, including one from
                // ConfigConnectionItem.Load, ends up here and shows the same message and setup
                // link as a failed test.
                SPUtility.TransferToErrorPage("Could not connect to Configuration database! Has it been setup?",
                                                  "Click here to setup the 'Configuration Database'",
                                                  Navigator.ConfigConnectionPage(SPContext.Current.Site));
            }

            // Reached only when the catch block has run and the transfer call hands control back;
            // callers should be ready for a null result in that case.
            return null;
        }

        /// <summary>
        /// Probes the configuration database by running the same credential query that
        /// ListSnapshotCredentials uses. A successful round trip means the server, database,
        /// credentials and SnapshotCredentials table are all usable. Any exception on the way,
        /// including one from impersonation or from building the connection string, makes the
        /// result false.
        /// </summary>
        private static bool TestConnection(ConfigConnectionItem configConnectionItem)
        {
            List<SnapshotCredential> snapshotCredentials;
            string connectionString;

            try
            {
                snapshotCredentials = null;

                // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
                try
                {
                    // The impersonation begun here is undone by the finally below under the same
                    // condition, so the two calls stay paired even when the query throws.
                    if (configConnectionItem.WindowsIntegratedSecurity)
                    {
                        Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                    }

                    // The same WindowsIntegratedSecurity flag that decides impersonation is passed
                    // to CreateSqlConnectionString, so an impersonated call asks for integrated
                    // security and a non-impersonated call passes the stored user name and
                    // password instead.
                    connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                           configConnectionItem.SQLDatabaseName,
                                                                           configConnectionItem.WindowsIntegratedSecurity,
                                                                           configConnectionItem.UserName,
                                                                           configConnectionItem.Password);

                    using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                    {
                        // ToList forces the query to run while the context is still open. The list
                        // itself is never read; only the fact that the round trip completed
                        // matters here.
                        snapshotCredentials = (from snapshotCredential in context.SnapshotCredentials
                                             orderby snapshotCredential.UserName
                                             select snapshotCredential).ToList();
                    }
                }
                finally
                {
                    if (configConnectionItem.WindowsIntegratedSecurity)
                    {
                        Impersonator.UndoImpersonation();
                    }
                }

                // Reached after the finally has undone impersonation; if UndoImpersonation itself
                // throws, the catch below reports false as well.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Retreives the Snapshot Credentials.
        /// </summary>
        /// <returns>Returns a list of Snapshot Credentials</returns>
        public static List<SnapshotCredential> ListSnapshotCredentials(ConfigConnectionItem configConnectionItem)
        {
            // The list is only read after the try completes normally, so a caller always receives
            // a list here, which may be empty when no credentials are stored.
            List<SnapshotCredential> snapshotCredentials = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                // The pattern below recurs in every configuration method of this class:
                // impersonate with the stored user name and password when
                // WindowsIntegratedSecurity is set, build the connection string with the same
                // flag, run the work in a fresh context, and undo impersonation in finally.
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                // A new LINQ to SQL context is created per call and disposed at the closing brace.
                // ToList has to run inside the using block because the query is deferred until
                // enumeration.
                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Sorted by UserName for display. The rows come back exactly as stored, so
                    // EncryptedPassword is still encrypted; GetSnapshotCredential is the path that
                    // decrypts a single credential.
                    snapshotCredentials = (from snapshotCredential in context.SnapshotCredentials
                                           orderby snapshotCredential.UserName
                                           select snapshotCredential).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            // Entities returned here are detached from their disposed context, so editing them
            // does not change the database until they are passed to SaveSnapshotCredential.
            return snapshotCredentials;
        }

        /// <summary>
        /// Retreives a Snapshot Credential based on the passed in Template, or returns null if not found.
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotCredentialUID">Uniquely identify the Snapshot Template to retreive</param>
        /// <returns>Returns a Snapshot Credential, or null if the credential is not found</returns>
        public static UnSecuredCredential GetSnapshotCredential(ConfigConnectionItem configConnectionItem, Guid snapshotCredentialUID)
        {
            // A list is used instead of a single-row query so that an unknown UID gives an empty
            // list and a null result rather than an exception.
            List<SnapshotCredential> snapshotCredentials = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Filters on the credential's UID; if several rows matched, only the first is
                    // used below.
                    snapshotCredentials = (from snapshotCredential in context.SnapshotCredentials
                                           where snapshotCredential.SnapshotCredentialUID == snapshotCredentialUID
                                           select snapshotCredential).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            // The list is always assigned when execution gets here, because a failing query leaves
            // the method through the finally without reaching this check.
            if (snapshotCredentials.Count > 0)
            {
                // Copies the stored row into an UnSecuredCredential and fills Password by
                // decrypting EncryptedPassword with the new object's DecryptPassword. The storage
                // and data source methods later in this class pass that plain Password to
                // Impersonator and to connection strings.
                UnSecuredCredential snapshotCredential = new UnSecuredCredential();

                snapshotCredential.SnapshotCredentialUID = snapshotCredentials[0].SnapshotCredentialUID;
                snapshotCredential.UserName = snapshotCredentials[0].UserName;
                snapshotCredential.Password = snapshotCredential.DecryptPassword(snapshotCredentials[0].EncryptedPassword);
                snapshotCredential.CreatedByUserName = snapshotCredentials[0].CreatedByUserName;
                snapshotCredential.CreatedDateTime = snapshotCredentials[0].CreatedDateTime;
                snapshotCredential.ModifiedByUserName = snapshotCredentials[0].ModifiedByUserName;
                snapshotCredential.ModifiedDateTime = snapshotCredentials[0].ModifiedDateTime;

                // Returns a new object, not the entity, so changing it has no effect on the
                // database until it is saved through SaveSnapshotCredential.
                return snapshotCredential;
            }
            else
                return null;
        }

        /// <summary>
        /// Saves a Snapshot Credential to the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotCredential">Snapshot Credential to save to the selected configuration database</param>
        public static void SaveSnapshotCredential(ConfigConnectionItem configConnectionItem, UnSecuredCredential snapshotCredential)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                // The connection string is built after impersonation has started, so an
                // integrated-security connection opened from it runs as the impersonated account.
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Guid.Empty marks a credential that has not been stored yet. The fresh UID is
                    // set on the new row only and is not written back to the caller's object, so
                    // the caller cannot read the new UID from its argument after this call.
                    if (snapshotCredential.SnapshotCredentialUID == Guid.Empty)
                    {
                        SnapshotCredential newCredential = new SnapshotCredential();

                        newCredential.SnapshotCredentialUID = Guid.NewGuid();
                        newCredential.CreatedByUserName = snapshotCredential.CreatedByUserName;
                        newCredential.CreatedDateTime = snapshotCredential.CreatedDateTime;
                        newCredential.ModifiedByUserName = snapshotCredential.ModifiedByUserName;
                        newCredential.ModifiedDateTime = snapshotCredential.ModifiedDateTime;
                        newCredential.UserName = snapshotCredential.UserName;
                        // The caller supplies a plain Password, and only the value returned by
                        // EncryptPassword on the caller's object reaches the table; the plain text
                        // is never stored.
                        newCredential.EncryptedPassword = snapshotCredential.EncryptPassword(snapshotCredential.Password);
                        context.SnapshotCredentials.InsertOnSubmit(newCredential);
                    }
                    else
                    {
                        // First throws when no row has the UID, so the update path requires an
                        // existing credential. CreatedByUserName and CreatedDateTime are not
                        // copied, so the original creator and creation time are kept.
                        SnapshotCredential updateSnapshotCredential = (from credential in context.SnapshotCredentials
                                                                       where credential.SnapshotCredentialUID == snapshotCredential.SnapshotCredentialUID
                                                                       select credential).First();

                        updateSnapshotCredential.ModifiedByUserName = snapshotCredential.ModifiedByUserName;
                        updateSnapshotCredential.ModifiedDateTime = snapshotCredential.ModifiedDateTime;
                        updateSnapshotCredential.UserName = snapshotCredential.UserName;
                        // The password is encrypted again on every update, so a caller editing
                        // only the user name must still supply the current plain Password or the
                        // stored one is replaced.
                        updateSnapshotCredential.EncryptedPassword = snapshotCredential.EncryptPassword(snapshotCredential.Password);
                    }

                    // A single SubmitChanges writes either the queued insert or the field changes
                    // tracked on the reloaded row.
                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// Deletes the Snapshot Credential whose UID is passed in from the connection database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotCredentialUID">Uniquely identifies the Snapshot Credential to remove</param>
        public static void DeleteSnapshotCredential(ConfigConnectionItem configConnectionItem, Guid snapshotCredentialUID)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Matching rows are loaded and each one is queued for deletion. An unknown UID
                    // gives an empty list and SubmitChanges then has nothing to write, so deleting
                    // the same credential twice does not throw.
                    List<SnapshotCredential> deleteSnapshotCredentials = (from snapshotCredential in context.SnapshotCredentials
                                                                          where snapshotCredential.SnapshotCredentialUID == snapshotCredentialUID
                                                                          select snapshotCredential).ToList();

                    foreach (SnapshotCredential deleteSnapshotCredential in deleteSnapshotCredentials)
                    {
                        // Storage targets and data sources that refer to this credential through
                        // SnapshotCredentialUID are not changed here.
                        context.SnapshotCredentials.DeleteOnSubmit(deleteSnapshotCredential);
                    }

                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// Retreives the Snapshot Configuration Setting.
        /// </summary>
        /// <returns>Returns the Snapshot Configuration Setting, or null if not found</returns>
        public static SnapshotConfigurationSetting GetSnapshotConfigurationSetting(ConfigConnectionItem configConnectionItem)
        {
            // Holds the query result; only the first row found is returned.
            List<SnapshotConfigurationSetting> snapshotConfigurationSettings = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Selects the settings row stored under Guid.Empty. CleanUp reads
                    // DaysToKeepLogEntries from this row to decide how old logs and instances must
                    // be before they are purged.
                    snapshotConfigurationSettings = (from snapshotConfiguration in context.SnapshotConfigurationSettings
                                           where snapshotConfiguration.SnapshotConfigurationSettingUID == Guid.Empty // there can only be 1!!
                                           select snapshotConfiguration).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            // Returns null when the settings row is missing. CleanUp uses the result without a
            // null check, so the row has to exist before processing runs.
            if (snapshotConfigurationSettings.Count > 0)
            {
                return snapshotConfigurationSettings[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Retreives a list of Snapshot Logs from the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <returns>Returns a list of Snapshot Logs from the selected configuration database</returns>
        public static List<SnapshotLog> ListSnapshotLogs(ConfigConnectionItem configConnectionItem)
        {
            List<SnapshotLog> snapshotLogs = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Newest entries first, by EntryCreatedDateTime. Every row is loaded with no
                    // limit, so the list grows until DeleteSnapshotLog purges old entries.
                    snapshotLogs = (from snapshotLog in context.SnapshotLogs
                                    orderby snapshotLog.EntryCreatedDateTime descending
                                    select snapshotLog).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return snapshotLogs;
        }

        /// <summary>
        /// Retreives a lists of Snapshot Logs based on the passed in Snapshot Log UID, or returns null if not found.
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotLogUID">Uniquely identify the Snapshot Log to retreive</param>
        /// <returns>Returns a snapshotLog, or null if the snapshot is not found</returns>
        public static SnapshotLog GetSnapshotLog(ConfigConnectionItem configConnectionItem, Guid snapshotLogUID)
        {
            List<SnapshotLog> snapshotLogs = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Looks up a single entry by its UID; the first match is returned below, or
                    // null when there is none.
                    snapshotLogs = (from snapshotLog in context.SnapshotLogs
                                    where snapshotLog.SnapshotLogUID == snapshotLogUID
                                    select snapshotLog).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            if (snapshotLogs.Count > 0)
            {
                return snapshotLogs[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Writes an error message to the logs, and maps the SQL Constraint to a user friendly error message where one is found
        /// </summary>
        /// <param name="configConnectionItem">Database details to connect to</param>
        /// <param name="snapshotEntityType">Type of Snapshot entity the error relates to</param>
        /// <param name="entityUID">UID of the entity to write the error for</param>
        /// <param name="exception">The Exeption to log</param>
        /// <param name="userFriendlyMessage">[Optional] The message to show to the user - if omitted it will come from either the mapped SQL error message or the exceptions own message</param>
        public static void WriteSnapshotError(ConfigConnectionItem configConnectionItem,
            SnapshotEntityType snapshotEntityType, Guid entityUID, Exception exception, string userFriendlyMessage)
        {
            // A message supplied by the caller wins. Otherwise the configuration lookup maps known
            // constraint names to friendly text, and the raw exception message is the last
            // fallback. If the lookup itself throws, nothing is logged and that new exception
            // reaches the caller.
            if (string.IsNullOrEmpty(userFriendlyMessage))
            {
                // First we have to get any user friendly error message from the snapshot configuration table
                userFriendlyMessage = GetSnapshotConfigurationErrorMessage(configConnectionItem, exception.Message);
                if (string.IsNullOrEmpty(userFriendlyMessage))
                {
                    userFriendlyMessage = exception.Message;
                }
            }
            string details;
            // Now we need to format the stack trace for the log.
            Exception current = exception;
            // The details start with the outer message and the outer stack trace; the loop below
            // appends each inner exception in turn. Example: outer 'A' wrapping 'B' gives 'A', a
            // newline, A's stack, a newline, 'Inner Exception : B', a newline, then B's stack.
            details = string.Format("{0}{1}{2}", current.Message, Environment.NewLine, exception.StackTrace);

            // Walks the whole InnerException chain, so wrapped exceptions from the data-set steps
            // keep their original cause in the stored details.
            while (current.InnerException != null)
            {
                current = current.InnerException;
                details = string.Format("{0}{1}Inner Exception : {2}{1}{3}", details, Environment.NewLine, current.Message, current.StackTrace);
            }

            if (string.IsNullOrEmpty(userFriendlyMessage))
            {
                userFriendlyMessage = exception.Message;
            }

            // Severity is always Error, so WriteSnapshotLog sends the entry to ULS through
            // LogError and also inserts it into the SnapshotLogs table.
            WriteSnapshotLog(configConnectionItem, snapshotEntityType, entityUID, LogEntrySeverity.Error, userFriendlyMessage, details);
        }

        /// <summary>
        /// Writes a log message to the Snapshot Logs table and to ULS since message and details could be quite long
        /// </summary>
        /// <param name="configConnectionItem">Database details to connect to</param>
        /// <param name="snapshotEntity">Type of Snapshot entity the log entry relates to</param>
        /// <param name="entityUID">UID of the entity to write the error for</param>
        /// <param name="logEntrySeverity">Indicates how serious / detail of the message</param>
        /// <param name="message">User friendly message displayed in the abbreviated log</param>
        /// <param name="details">optional extended error details</param>
        public static void WriteSnapshotLog(ConfigConnectionItem configConnectionItem,
            SnapshotEntityType snapshotEntity, Guid entityUID, LogEntrySeverity logEntrySeverity, string message, string details)
        {
            // ULS writes run inside SPSecurity.RunWithElevatedPrivileges, so they use the
            // application pool identity rather than the current user. They receive the full
            // message and details before any truncation below.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // Severity selects the ULS call: Error goes through LogError, Warning goes through
                // LogMessage with the 'Warning' label, and every other severity, Information and
                // Verbose included, goes through LogMessage with the 'Information' label.
                if (logEntrySeverity == LogEntrySeverity.Error)
                {
                    ULSLoggingService.LogError(string.Format("{0} : {1}", message, details));
                }
                else if (logEntrySeverity == LogEntrySeverity.Warning)
                {
                    ULSLoggingService.LogMessage("Warning", string.Format("{0} : {1}", message, details));
                }
                else
                {
                    ULSLoggingService.LogMessage("Information", string.Format("{0} : {1}", message, details));

                }
            });

            // Example: a 300-character message is moved whole to the front of details, followed by
            // a newline, and the stored message becomes its first 252 characters plus '...', which
            // is exactly 255 characters. A message of 255 characters or fewer is stored unchanged.
            if (message.Length > 255) // SQL Varchar can only hold 255 chars
            {
                details = string.Format("{0}{1}{2}", message, Environment.NewLine, details);
                message = string.Format("{0}...", message.Substring(0, 252));
            }

            // EntryCreatedDateTime uses the server's local time, which DeleteSnapshotLog and the
            // newest-first listing compare against. Severity and SnapshotEntity are stored as the
            // integer values of their enums.
            SnapshotLog snapshotLog = new SnapshotLog();

            snapshotLog.Details = details;
            snapshotLog.EntryCreatedDateTime = DateTime.Now;
            snapshotLog.Message = message;
            snapshotLog.Severity = (int)logEntrySeverity;
            snapshotLog.SnapshotEntity = (int)snapshotEntity;
            // entityUID may be Guid.Empty for entries that belong to no single entity, as in
            // CleanUp and the license check.
            snapshotLog.SnapshotEntityUID = entityUID;

            // SnapshotLogUID is not set here, so SaveSnapshotLog takes its insert path when the
            // new object's UID is Guid.Empty and assigns one.
            SaveSnapshotLog(configConnectionItem, snapshotLog);
        }

        /// <summary>
        /// Saves a Snapshot Log to the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotLog">Snapshot Log to save to the selected configuration database</param>
        private static void SaveSnapshotLog(ConfigConnectionItem configConnectionItem, SnapshotLog snapshotLog)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Guid.Empty means insert. The UID is assigned on the caller's own object
                    // before InsertOnSubmit, so the caller's SnapshotLog carries the new UID
                    // afterwards.
                    if (snapshotLog.SnapshotLogUID == Guid.Empty)
                    {
                        snapshotLog.SnapshotLogUID = Guid.NewGuid();
                        context.SnapshotLogs.InsertOnSubmit(snapshotLog);
                    }
                    else
                    {
                        // The update path reloads the stored row by UID, and First throws if it is
                        // missing. Every data column is then overwritten from the argument.
                        SnapshotLog updateSnapshotLog = (from item in context.SnapshotLogs
                                                                    where item.SnapshotLogUID == snapshotLog.SnapshotLogUID
                                                                    select item).First();

                        updateSnapshotLog.Details = snapshotLog.Details;
                        updateSnapshotLog.EntryCreatedDateTime = snapshotLog.EntryCreatedDateTime;
                        updateSnapshotLog.Message = snapshotLog.Message;
                        updateSnapshotLog.Severity = snapshotLog.Severity;
                        updateSnapshotLog.SnapshotEntity = snapshotLog.SnapshotEntity;
                        updateSnapshotLog.SnapshotEntityUID = snapshotLog.SnapshotEntityUID;
                    }

                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// Deletes the Snapshot Logs created before the passed in date
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="createdBeforeDateTime">Date and time before which any Snapshot Logs should be deelted from the connection database</param>
        public static void DeleteSnapshotLog(ConfigConnectionItem configConnectionItem, DateTime createdBeforeDateTime)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Strict less-than, so an entry created exactly at createdBeforeDateTime is
                    // kept. Matching rows are loaded into memory and queued one by one, so
                    // SubmitChanges sends one delete per row.
                    List<SnapshotLog> deleteSnapshotLogs = (from snapshotLog in context.SnapshotLogs
                                                                          where snapshotLog.EntryCreatedDateTime < createdBeforeDateTime
                                                                          select snapshotLog).ToList();

                    foreach (SnapshotLog deleteSnapshotLog in deleteSnapshotLogs)
                    {
                        context.SnapshotLogs.DeleteOnSubmit(deleteSnapshotLog);
                    }

                    // When nothing matched, SubmitChanges has nothing to send.
                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        #endregion

        #region Snapshot Template Methods

        /// <summary>
        /// Retreives a list of Snapshot Templates from the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <returns>Returns a list of Snapshot Templates from the selected configuration database</returns>
        public static List<SnapshotTemplate> ListSnapshotTemplates(ConfigConnectionItem configConnectionItem)
        {
            List<SnapshotTemplate> snapshotTemplates = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Ordered by Name for display and includes disabled templates; callers filter
                    // on Enabled where it matters.
                    snapshotTemplates = (from snapshotTemplate in context.SnapshotTemplates
                                        orderby snapshotTemplate.Name
                                        select snapshotTemplate).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return snapshotTemplates;
        }

        /// <summary>
        /// Retreives a list of Templates associated with a Schedule
        /// </summary>
        public static List<SnapshotTemplate> ListSnapshotTemplatesForSchedule(ConfigConnectionItem connectionItem,
            Guid snapshotScheduleUID)
        {
            List<SnapshotTemplate> snapshotTemplates = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (connectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(connectionItem.UserName, connectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(connectionItem.SQLServerName,
                                                                       connectionItem.SQLDatabaseName,
                                                                       connectionItem.WindowsIntegratedSecurity,
                                                                       connectionItem.UserName,
                                                                       connectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Templates point at their schedule through SnapshotScheduleUID. Both
                    // ScheduleNewSnapshotInstancesToProcess and CancelScheduledSnapshots walk this
                    // list for a schedule.
                    snapshotTemplates = (from snapshotTemplate in context.SnapshotTemplates
                                        where snapshotTemplate.SnapshotScheduleUID == snapshotScheduleUID
                                        orderby snapshotTemplate.Name
                                        select snapshotTemplate).ToList();
                }
            }
            finally
            {
                if (connectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return snapshotTemplates;
        }

        /// <summary>
        /// Retreives a list of Snapshot Templates based on the passed in Template UID, or returns null if not found.
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotTemplateUID">Uniquely identify the Snapshot Template to retreive</param>
        /// <returns>Returns a snapshotTemplate, or null if the snapshot is not found</returns>
        public static SnapshotTemplate GetSnapshotTemplate(ConfigConnectionItem configConnectionItem, Guid snapshotTemplateUID)
        {
            List<SnapshotTemplate> snapshotTemplates = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Looks up one template by UID; the first row is returned below.
                    snapshotTemplates = (from snapshotTemplate in context.SnapshotTemplates
                                        where snapshotTemplate.SnapshotTemplateUID == snapshotTemplateUID
                                        orderby snapshotTemplate.Name
                                        select snapshotTemplate).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            // Returns null when the template is absent. The processing and table methods use the
            // result without checking, so every instance and data set must point at an existing
            // template.
            if (snapshotTemplates.Count > 0)
            {
                return snapshotTemplates[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Saves a Snapshot Template to the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotTemplate">Snapshot Template to save to the selected configuration database</param>
        public static void SaveSnapshotTemplate(ConfigConnectionItem configConnectionItem, SnapshotTemplate snapshotTemplate)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // A new template gets its UID on the caller's object before InsertOnSubmit, so
                    // the caller can use SnapshotTemplateUID as soon as this call returns.
                    if (snapshotTemplate.SnapshotTemplateUID == Guid.Empty)
                    {
                        snapshotTemplate.SnapshotTemplateUID = Guid.NewGuid();
                        context.SnapshotTemplates.InsertOnSubmit(snapshotTemplate);
                    }
                    else
                    {
                        // The update path reloads the tracked row and copies each editable column
                        // across. A column added to SnapshotTemplate is not saved on update until
                        // a copy line is added here. CreatedByUserName and CreatedDateTime are not
                        // copied.
                        SnapshotTemplate updateSnapshotTemplate = (from template in context.SnapshotTemplates
                                                                where template.SnapshotTemplateUID == snapshotTemplate.SnapshotTemplateUID
                                                                select template).First();

                        updateSnapshotTemplate.ModifiedByUserName = snapshotTemplate.ModifiedByUserName;
                        updateSnapshotTemplate.ModifiedDateTime = snapshotTemplate.ModifiedDateTime;
                        updateSnapshotTemplate.AllowPartialUpdates = snapshotTemplate.AllowPartialUpdates;
                        updateSnapshotTemplate.AllowReRunAndOverWriteLastSnapshot = snapshotTemplate.AllowReRunAndOverWriteLastSnapshot;
                        updateSnapshotTemplate.AllowRenamingInstance = snapshotTemplate.AllowRenamingInstance;
                        updateSnapshotTemplate.AllowReschedulingInstance = snapshotTemplate.AllowReschedulingInstance;
                        updateSnapshotTemplate.Description = snapshotTemplate.Description;
                        updateSnapshotTemplate.Enabled = snapshotTemplate.Enabled;
                        // ExecutionStatus, LastExecutedDateTime and NextInstanceScheduleDateTime
                        // are also written here, so processing and scheduling record their run
                        // state through this same method and overwrite these columns with whatever
                        // the passed object holds.
                        updateSnapshotTemplate.ExecutionStatus = snapshotTemplate.ExecutionStatus;
                        updateSnapshotTemplate.InstancesToScheduleIntoTheFuture = snapshotTemplate.InstancesToScheduleIntoTheFuture;
                        updateSnapshotTemplate.InstanceDeletionType = snapshotTemplate.InstanceDeletionType;
                        updateSnapshotTemplate.LastExecutedDateTime = snapshotTemplate.LastExecutedDateTime;
                        updateSnapshotTemplate.Name = snapshotTemplate.Name;
                        updateSnapshotTemplate.NumberOfSnapshotsToKeep = snapshotTemplate.NumberOfSnapshotsToKeep;
                        updateSnapshotTemplate.RemoveOldSnapshotsBeforeProcessing = snapshotTemplate.RemoveOldSnapshotsBeforeProcessing;
                        updateSnapshotTemplate.SnapshotScheduleUID = snapshotTemplate.SnapshotScheduleUID;
                        updateSnapshotTemplate.SnapshotStorageUID = snapshotTemplate.SnapshotStorageUID;
                        updateSnapshotTemplate.NextInstanceScheduleDateTime = snapshotTemplate.NextInstanceScheduleDateTime;
                    }

                    // All copied columns are written together; LINQ to SQL only sends the columns
                    // whose values actually changed.
                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// Deletes the Snapshot Template whose UID is passed in from the connection database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotTemplateUID">Uniquely identifies the Snapshot Template to remove</param>
        public static void DeleteSnapshotTemplate(ConfigConnectionItem configConnectionItem, Guid snapshotTemplateUID)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // By scanning all snapshot indexes we can make sure we remove anything which may exist, even if the DB is currently corrupt
                    List<SnapshotIndex> deleteSnapshotIndexes = (from snapshotIndex in context.SnapshotIndexes
                                                                      where snapshotIndex.SnapshotDataSet.SnapshotTemplateUID == snapshotTemplateUID
                                                                      select snapshotIndex).ToList();

                    foreach (SnapshotIndex deleteSnapshotIndex in deleteSnapshotIndexes)
                    {
                        context.SnapshotIndexes.DeleteOnSubmit(deleteSnapshotIndex);
                    }

                    // By scanning all snapshot datasets we can make sure we remove anything which may exist, even if the DB is currently corrupt
                    List<SnapshotDataSet> deleteSnapshotDataSets = (from snapshotDataSet in context.SnapshotDataSets
                                                                where snapshotDataSet.SnapshotTemplateUID == snapshotTemplateUID 
                                                                select snapshotDataSet).ToList();

                    // Every data set of the template is queued for removal, whatever its Enabled
                    // state.
                    foreach (SnapshotDataSet deleteSnapshotDataSet in deleteSnapshotDataSets)
                    {
                        context.SnapshotDataSets.DeleteOnSubmit(deleteSnapshotDataSet);
                    }

                    // The template row is queued last. All three groups of deletes go to the
                    // database in the single SubmitChanges below. Instances, storage tables and
                    // storage indexes are not touched by this method.
                    List<SnapshotTemplate> deleteSnapshotTemplates = (from snapshotTemplate in context.SnapshotTemplates
                                                                      where snapshotTemplate.SnapshotTemplateUID == snapshotTemplateUID
                                                                      select snapshotTemplate).ToList();

                    foreach (SnapshotTemplate deleteSnapshotTemplate in deleteSnapshotTemplates)
                    {
                        context.SnapshotTemplates.DeleteOnSubmit(deleteSnapshotTemplate);
                    }

                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        #endregion

        #region Snapshot DataSet Methods

        /// <summary>
        /// Retreives a list of Snapshot DataSets for the passed in Snapshot Template from the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <returns>Returns a list of Snapshot Templates from the selected configuration database</returns>
        public static List<SnapshotDataSet> ListSnapshotTemplateDataSets(ConfigConnectionItem configConnectionItem, Guid snapshotTemplateUID)
        {
            List<SnapshotDataSet> snapshotDataSets = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Ordered by Name, and disabled data sets are included.
                    // CreateSnapshotForInstance and DeleteSnapshotForInstance process the data
                    // sets in this order and skip the disabled ones.
                    snapshotDataSets = (from snapshotDataSet in context.SnapshotDataSets
                                        where snapshotDataSet.SnapshotTemplateUID == snapshotTemplateUID
                                        orderby snapshotDataSet.Name
                                        select snapshotDataSet).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return snapshotDataSets;
        }

        /// <summary>
        /// Retreives a list of Snapshot DataSets based on the passed in DataSet UID, or returns null if not found.
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotDataSetUID">Uniquely identify the Snapshot DataSet to retreive</param>
        /// <returns>Returns a snapshotDataSet, or null if the snapshot is not found</returns>
        public static SnapshotDataSet GetSnapshotDataSet(ConfigConnectionItem configConnectionItem, Guid snapshotDataSetUID)
        {
            List<SnapshotDataSet> snapshotDataSets = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Looks up one data set by UID; the first row is returned below.
                    snapshotDataSets = (from snapshotDataSet in context.SnapshotDataSets
                                        where snapshotDataSet.SnapshotDataSetUID == snapshotDataSetUID
                                        orderby snapshotDataSet.Name
                                        select snapshotDataSet).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            // Returns null when the data set is absent. CreateSnapshotForDataSet,
            // DeleteSnapshotForDataSet and the table methods read Enabled or TargetTableName from
            // the result straight away.
            if (snapshotDataSets.Count > 0)
            {
                return snapshotDataSets[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Saves a Snapshot DataSet to the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotDataSet">Snapshot DataSet to save to the selected configuration database</param>
        public static void SaveSnapshotDataSet(ConfigConnectionItem configConnectionItem, SnapshotDataSet snapshotDataSet)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    if (snapshotDataSet.SnapshotDataSetUID == Guid.Empty)
                    {
                        // A new data set gets its UID on the caller's object before insert, so the
                        // caller can use it at once, for example to call CreateSnapshotTable.
                        snapshotDataSet.SnapshotDataSetUID = Guid.NewGuid();
                        context.SnapshotDataSets.InsertOnSubmit(snapshotDataSet);
                    }
                    else
                    {
                        // The update path reloads the stored row, and First throws if it is
                        // missing. The listed columns are copied and the Created fields are kept.
                        SnapshotDataSet updateSnapshotDataSet = (from snapshot in context.SnapshotDataSets
                                                                    where snapshot.SnapshotDataSetUID == snapshotDataSet.SnapshotDataSetUID
                                                                    select snapshot).First();

                        updateSnapshotDataSet.ModifiedByUserName = snapshotDataSet.ModifiedByUserName;
                        updateSnapshotDataSet.ModifiedDateTime = snapshotDataSet.ModifiedDateTime;
                        updateSnapshotDataSet.Description = snapshotDataSet.Description;
                        updateSnapshotDataSet.Name = snapshotDataSet.Name;
                        updateSnapshotDataSet.Enabled = snapshotDataSet.Enabled;
                        updateSnapshotDataSet.SnapshotDataSourceUID = snapshotDataSet.SnapshotDataSourceUID;
                        updateSnapshotDataSet.SnapshotTemplateUID = snapshotDataSet.SnapshotTemplateUID;
                        // SourceQueryString and SourceQueryTimeoutMinutes feed
                        // ReadDataSourceDataTable, and TargetTableName names the storage table
                        // that CreateSnapshotForDataSet writes to. Saving new values here does not
                        // alter a storage table that already exists.
                        updateSnapshotDataSet.SourceQueryString = snapshotDataSet.SourceQueryString;
                        updateSnapshotDataSet.SourceQueryTimeoutMinutes = snapshotDataSet.SourceQueryTimeoutMinutes;
                        updateSnapshotDataSet.TargetTableName = snapshotDataSet.TargetTableName;
                        updateSnapshotDataSet.EnableBlockInserts = snapshotDataSet.EnableBlockInserts;
                    }

                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// Deletes the Snapshot DataSet whose UID is passed in from the connection database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotDataSetUID">Uniquely identifies the Snapshot DataSet to remove</param>
        public static void DeleteSnapshotDataSet(ConfigConnectionItem configConnectionItem, Guid snapshotDataSetUID)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);
                
                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // By scanning all snapshot indexes we can make sure we remove anything which may exist, even if the DB is currently corrupt
                    List<SnapshotIndex> deleteSnapshotIndexes = (from snapshotIndex in context.SnapshotIndexes
                                                                      where snapshotIndex.SnapshotDataSetUID == snapshotDataSetUID
                                                                      select snapshotIndex).ToList();

                    foreach (SnapshotIndex deleteSnapshotIndex in deleteSnapshotIndexes)
                    {
                        context.SnapshotIndexes.DeleteOnSubmit(deleteSnapshotIndex);
                    }

                    // By scanning all snapshot datasets we can make sure we remove anything which may exist, even if the DB is currently corrupt
                    List<SnapshotDataSet> deleteSnapshotDataSets = (from snapshotdataSet in context.SnapshotDataSets
                                                                where snapshotdataSet.SnapshotDataSetUID == snapshotDataSetUID 
                                                                select snapshotdataSet).ToList();

                    foreach (SnapshotDataSet deleteSnapshotDataSet in deleteSnapshotDataSets)
                    {
                        context.SnapshotDataSets.DeleteOnSubmit(deleteSnapshotDataSet);
                    }

                    // Only configuration rows are removed; the storage table is dropped separately
                    // by DeleteSnapshotTable.
                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        #endregion

        #region Snapshot Index Methods

        /// <summary>
        /// Retreives a list of Snapshot Indexes for the passed in Snapshot DataSet in the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <returns>Returns a list of Snapshot Indexes from the selected configuration database</returns>
        public static List<SnapshotIndex> ListSnapshotIndexes(ConfigConnectionItem configConnectionItem, Guid snapshotDataSetUID)
        {
            List<SnapshotIndex> snapshotIndexes = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Ordered by Name. CreateSnapshotTable uses this list twice: to force indexed
                    // columns NOT NULL and to create each enabled index afterwards.
                    snapshotIndexes = (from snapshotIndex in context.SnapshotIndexes
                                          where snapshotIndex.SnapshotDataSetUID == snapshotDataSetUID
                                          orderby snapshotIndex.Name
                                          select snapshotIndex).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return snapshotIndexes;
        }

        /// <summary>
        /// Retreives a list of Snapshot Indexes based on the passed in Index UID, or returns null if not found.
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotIndexUID">Uniquely identify the Snapshot Index to retreive</param>
        /// <returns>Returns a snapshotIndex, or null if the index is not found</returns>
        public static SnapshotIndex GetSnapshotIndex(ConfigConnectionItem configConnectionItem, Guid snapshotIndexUID)
        {
            List<SnapshotIndex> snapshotIndexes = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Looks up one index by SnapshotDataSetIndexUID; returns null below when
                    // absent, and the table index methods use the result without a check.
                    snapshotIndexes = (from snapshotIndex in context.SnapshotIndexes
                                          where snapshotIndex.SnapshotDataSetIndexUID == snapshotIndexUID
                                          orderby snapshotIndex.Name
                                          select snapshotIndex).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            if (snapshotIndexes.Count > 0)
            {
                return snapshotIndexes[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Saves a Snapshot Index to the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotIndex">Snapshot Index to save to the selected configuration database</param>
        public static void SaveSnapshotIndex(ConfigConnectionItem configConnectionItem, SnapshotIndex snapshotIndex)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    if (snapshotIndex.SnapshotDataSetIndexUID == Guid.Empty)
                    {
                        // A new index gets its UID on the caller's object before insert, so
                        // CreateSnapshotTableIndex can be called with it straight after.
                        snapshotIndex.SnapshotDataSetIndexUID = Guid.NewGuid();
                        context.SnapshotIndexes.InsertOnSubmit(snapshotIndex);
                    }
                    else
                    {
                        SnapshotIndex updateSnapshotIndex = (from item in context.SnapshotIndexes
                                                                    where item.SnapshotDataSetIndexUID == snapshotIndex.SnapshotDataSetIndexUID
                                                                    select item).First();

                        updateSnapshotIndex.ModifiedByUserName = snapshotIndex.ModifiedByUserName;
                        updateSnapshotIndex.ModifiedDateTime = snapshotIndex.ModifiedDateTime;
                        updateSnapshotIndex.Name = snapshotIndex.Name;
                        updateSnapshotIndex.Enabled = snapshotIndex.Enabled;
                        // FieldNames holds one column name per line, which IndexedFieldNames
                        // splits on Environment.NewLine. Saving a change here does not rebuild the
                        // physical index in storage.
                        updateSnapshotIndex.FieldNames = snapshotIndex.FieldNames;
                        updateSnapshotIndex.IsUnique = snapshotIndex.IsUnique;
                        updateSnapshotIndex.SnapshotDataSetUID = snapshotIndex.SnapshotDataSetUID;
                        updateSnapshotIndex.Type = snapshotIndex.Type;
                        // ViolationUserMessage is the text that GetSnapshotInstanceErrorMessage
                        // returns for an index found by its Name.
                        updateSnapshotIndex.ViolationUserMessage = snapshotIndex.ViolationUserMessage;
                    }

                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// Deletes the Snapshot Index whose UID is passed in from the connection database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotIndexUID">Uniquely identifies the Snapshot Index to remove</param>
        public static void DeleteSnapshotIndex(ConfigConnectionItem configConnectionItem, Guid snapshotIndexUID)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // An unknown UID gives an empty list and nothing is deleted. The physical
                    // index is dropped separately by DeleteSnapshotTableIndex, which reads this
                    // row, so that call has to come before this one.
                    List<SnapshotIndex> deleteSnapshotIndexes = (from snapshotIndex in context.SnapshotIndexes
                                                                      where snapshotIndex.SnapshotDataSetIndexUID == snapshotIndexUID
                                                                      select snapshotIndex).ToList();

                    foreach (SnapshotIndex deleteSnapshotIndex in deleteSnapshotIndexes)
                    {
                        context.SnapshotIndexes.DeleteOnSubmit(deleteSnapshotIndex);
                    }

                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        #endregion

        #region Snapshot Storage Methods

        /// <summary>
        /// Retreives a list of Snapshot Storage from the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <returns>Returns a list of Snapshot Storage from the selected configuration database</returns>
        public static List<SnapshotStorage> ListSnapshotStorage(ConfigConnectionItem configConnectionItem)
        {
            List<SnapshotStorage> snapshotStorages = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Ordered by Name; every storage target is returned.
                    snapshotStorages = (from snapshotStorage in context.SnapshotStorages
                                          orderby snapshotStorage.Name
                                          select snapshotStorage).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return snapshotStorages;
        }

        /// <summary>
        /// Retreives a list of Snapshot Storages based on the passed in DataSource UID, or returns null if not found.
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotStorageUID">Uniquely identify the Snapshot Storage to retreive</param>
        /// <returns>Returns a Snapshot Storage, or null if the storage source is not found</returns>
        public static SnapshotStorage GetSnapshotStorage(ConfigConnectionItem configConnectionItem, Guid snapshotStorageUID)
        {
            List<SnapshotStorage> snapshotStorages = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Looks up one storage target by UID; returns null below when absent, and the
                    // storage methods use the result without a check.
                    snapshotStorages = (from snapshotStorage in context.SnapshotStorages
                                        where snapshotStorage.SnapshotStorageUID == snapshotStorageUID
                                        orderby snapshotStorage.Name
                                        select snapshotStorage).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            if (snapshotStorages.Count > 0)
            {
                return snapshotStorages[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Saves a Snapshot Storage to the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotStorage">Snapshot Storage to save to the selected configuration database</param>
        public static void SaveSnapshotStorage(ConfigConnectionItem configConnectionItem, SnapshotStorage snapshotStorage)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    if (snapshotStorage.SnapshotStorageUID == Guid.Empty)
                    {
                        // A new storage target gets its UID on the caller's object before insert.
                        snapshotStorage.SnapshotStorageUID = Guid.NewGuid();
                        context.SnapshotStorages.InsertOnSubmit(snapshotStorage);
                    }
                    else
                    {
                        SnapshotStorage updateSnapshotStorage = (from storage in context.SnapshotStorages
                                                                    where storage.SnapshotStorageUID == snapshotStorage.SnapshotStorageUID
                                                                    select storage).First();

                        updateSnapshotStorage.ModifiedByUserName = snapshotStorage.ModifiedByUserName;
                        updateSnapshotStorage.ModifiedDateTime = snapshotStorage.ModifiedDateTime;
                        updateSnapshotStorage.Name = snapshotStorage.Name;
                        // SnapshotCredentialUID and CredentialType decide how the storage database
                        // is reached. The Windows credential type makes the storage methods
                        // impersonate that credential and ask for integrated security; any other
                        // type puts the user name and password into the connection string.
                        updateSnapshotStorage.SnapshotCredentialUID = snapshotStorage.SnapshotCredentialUID;
                        updateSnapshotStorage.SQLDatabaseName = snapshotStorage.SQLDatabaseName;
                        updateSnapshotStorage.SQLServerName = snapshotStorage.SQLServerName;
                        updateSnapshotStorage.SQLVersion = snapshotStorage.SQLVersion;
                        updateSnapshotStorage.CredentialType = snapshotStorage.CredentialType;
                    }

                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// Deletes the Snapshot Storage whose UID is passed in from the connection database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotStorageUID">Uniquely identifies the Snapshot Storage to remove</param>
        public static void DeleteSnapshotStorage(ConfigConnectionItem configConnectionItem, Guid snapshotStorageUID)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Templates that still refer to this storage through SnapshotStorageUID are
                    // not changed here.
                    List<SnapshotStorage> deleteSnapshotStorages = (from snapshotStorage in context.SnapshotStorages
                                                                          where snapshotStorage.SnapshotStorageUID == snapshotStorageUID
                                                                          select snapshotStorage).ToList();

                    foreach (SnapshotStorage deleteSnapshotStorage in deleteSnapshotStorages)
                    {
                        context.SnapshotStorages.DeleteOnSubmit(deleteSnapshotStorage);
                    }

                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        #endregion

        #region Snapshot DataSource Methods

        /// <summary>
        /// Retreives a list of Snapshot Data Sources from the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <returns>Returns a list of Snapshot Data Sources from the selected configuration database</returns>
        public static List<SnapshotDataSource> ListSnapshotDataSource(ConfigConnectionItem configConnectionItem)
        {
            List<SnapshotDataSource> snapshotDataSources = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Ordered by Name; every data source is returned.
                    snapshotDataSources = (from snapshotDataSource in context.SnapshotDataSources
                                          orderby snapshotDataSource.Name
                                          select snapshotDataSource).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return snapshotDataSources;
        }

        /// <summary>
        /// Retreives a list of Snapshot Data Sources based on the passed in DataSource UID, or returns null if not found.
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotDataSourceUID">Uniquely identify the Snapshot Data Source to retreive</param>
        /// <returns>Returns a Snapshot Data Source, or null if the data source is not found</returns>
        public static SnapshotDataSource GetSnapshotDataSource(ConfigConnectionItem configConnectionItem, Guid snapshotDataSourceUID)
        {
            List<SnapshotDataSource> snapshotDataSources = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Looks up one data source by UID; returns null below when absent, and the
                    // reader methods use the result without a check.
                    snapshotDataSources = (from snapshotDataSource in context.SnapshotDataSources
                                                where snapshotDataSource.SnapshotDataSourceUID == snapshotDataSourceUID
                                                orderby snapshotDataSource.Name
                                                select snapshotDataSource).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            if (snapshotDataSources.Count > 0)
            {
                return snapshotDataSources[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Saves a Snapshot Data Source to the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotDataSource">Snapshot Data Source to save to the selected configuration database</param>
        public static void SaveSnapshotDataSource(ConfigConnectionItem configConnectionItem, SnapshotDataSource snapshotDataSource)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    if (snapshotDataSource.SnapshotDataSourceUID == Guid.Empty)
                    {
                        // A new data source gets its UID on the caller's object before insert.
                        snapshotDataSource.SnapshotDataSourceUID = Guid.NewGuid();
                        context.SnapshotDataSources.InsertOnSubmit(snapshotDataSource);
                    }
                    else
                    {
                        SnapshotDataSource updateSnapshotDataSource = (from item in context.SnapshotDataSources
                                                                      where item.SnapshotDataSourceUID == snapshotDataSource.SnapshotDataSourceUID
                                                                      select item).First();

                        updateSnapshotDataSource.ModifiedByUserName = snapshotDataSource.ModifiedByUserName;
                        updateSnapshotDataSource.ModifiedDateTime = snapshotDataSource.ModifiedDateTime;
                        updateSnapshotDataSource.Name = snapshotDataSource.Name;
                        updateSnapshotDataSource.CredentialType = snapshotDataSource.CredentialType;
                        // DataSourceConnectionString is used as an OLE DB string. For the SQL
                        // DataSourceType the reader methods put a provider in front and append the
                        // credential's user name and password, so the stored string should hold
                        // only the server and database parts.
                        updateSnapshotDataSource.DataSourceConnectionString = snapshotDataSource.DataSourceConnectionString;
                        updateSnapshotDataSource.DataSourceType = snapshotDataSource.DataSourceType;
                        updateSnapshotDataSource.Description = snapshotDataSource.Description;
                        updateSnapshotDataSource.SnapshotCredentialUID = snapshotDataSource.SnapshotCredentialUID;
                    }

                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// Deletes the Snapshot Data Source whose UID is passed in from the connection database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotDataSourceUID">Uniquely identifies the Snapshot Data Source to remove</param>
        public static void DeleteSnapshotDataSource(ConfigConnectionItem configConnectionItem, Guid snapshotDataSourceUID)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Data sets that still refer to this source through SnapshotDataSourceUID are
                    // not changed here.
                    List<SnapshotDataSource> deleteSnapshotDataSources = (from snapshotDataSource in context.SnapshotDataSources
                                                                where snapshotDataSource.SnapshotDataSourceUID == snapshotDataSourceUID
                                                                select snapshotDataSource).ToList();

                    foreach (SnapshotDataSource deleteSnapshotDataSource in deleteSnapshotDataSources)
                    {
                        context.SnapshotDataSources.DeleteOnSubmit(deleteSnapshotDataSource);
                    }

                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        #endregion

        #region Snapshot Schedule Methods

        /// <summary>
        /// Retrieves the complete list of Schedules
        /// </summary>
        /// <param name="configConnectionItem"></param>
        /// <returns></returns>
        public static List<SnapshotSchedule> ListSnapshotSchedule(ConfigConnectionItem configConnectionItem)
        {
            List<SnapshotSchedule> snapshotSchedules = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Ordered by Name. ScheduleNewSnapshotInstancesToProcess uses this full list
                    // when it is called without a schedule UID.
                    snapshotSchedules = (from snapshotSchedule in context.SnapshotSchedules
                                           orderby snapshotSchedule.Name
                                           select snapshotSchedule).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return snapshotSchedules;
        }

        /// <summary>
        /// Retreives a list of Snapshot Schedules based on the passed in Schedue UID, or returns null if not found.
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotScheduleUID">Uniquely identify the Snapshot Schedule to retreive</param>
        /// <returns>Returns a Snapshot Schedule, or null if the schedule is not found</returns>
        public static SnapshotSchedule GetSnapshotSchedule(ConfigConnectionItem configConnectionItem, Guid snapshotScheduleUID)
        {
            List<SnapshotSchedule> snapshotSchedules = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Looks up one schedule by UID; returns null below when absent.
                    snapshotSchedules = (from snapshotSchedule in context.SnapshotSchedules
                                                where snapshotSchedule.SnapshotScheduleUID == snapshotScheduleUID
                                                orderby snapshotSchedule.Name
                                                select snapshotSchedule).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            if (snapshotSchedules.Count > 0)
            {
                return snapshotSchedules[0];
            }
            else
                return null;
        }

        /// <summary>
        /// Saves a Snapshot Schedule to the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotSchedule">Snapshot Schedule to save to the selected configuration database</param>
        public static void SaveSnapshotSchedule(ConfigConnectionItem configConnectionItem, SnapshotSchedule snapshotSchedule)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    if (snapshotSchedule.SnapshotScheduleUID == Guid.Empty)
                    {
                        // A new schedule gets its UID on the caller's object before insert.
                        snapshotSchedule.SnapshotScheduleUID = Guid.NewGuid();
                        context.SnapshotSchedules.InsertOnSubmit(snapshotSchedule);
                    }
                    else
                    {
                        SnapshotSchedule updateSnapshotSchedule = (from item in context.SnapshotSchedules
                                                                      where item.SnapshotScheduleUID == snapshotSchedule.SnapshotScheduleUID
                                                                      select item).First();

                        updateSnapshotSchedule.ModifiedByUserName = snapshotSchedule.ModifiedByUserName;
                        updateSnapshotSchedule.ModifiedDateTime = snapshotSchedule.ModifiedDateTime;
                        updateSnapshotSchedule.Name = snapshotSchedule.Name;
                        updateSnapshotSchedule.Description = snapshotSchedule.Description;
                        // NextRunDateTime, FrequencyUnit and FrequencyValue drive
                        // IncrementToNextDateTime in ScheduleNewSnapshotInstancesToProcess, which
                        // saves the advanced NextRunDateTime back through this method.
                        updateSnapshotSchedule.NextRunDateTime = snapshotSchedule.NextRunDateTime;
                        updateSnapshotSchedule.FrequencyUnit = snapshotSchedule.FrequencyUnit;
                        updateSnapshotSchedule.FrequencyValue = snapshotSchedule.FrequencyValue;
                        // Enabled is also written when a RunOnce schedule disables itself after
                        // its single scheduling pass.
                        updateSnapshotSchedule.Enabled = snapshotSchedule.Enabled;
                    }

                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// Deletes the Snapshot Schedule whose UID is passed in from the connection database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotScheduleUID">Uniquely identifies the Snapshot Schedule to remove</param>
        public static void DeleteSnapshotSchedule(ConfigConnectionItem configConnectionItem, Guid snapshotScheduleUID)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Instances and templates that refer to the schedule are left unchanged;
                    // CancelScheduledSnapshots is the method that handles those.
                    List<SnapshotSchedule> deleteSnapshotSchedules = (from scheduleItem in context.SnapshotSchedules
                                                                          where scheduleItem.SnapshotScheduleUID == snapshotScheduleUID
                                                                          select scheduleItem).ToList();

                    foreach (SnapshotSchedule deleteSchedule in deleteSnapshotSchedules)
                    {
                        context.SnapshotSchedules.DeleteOnSubmit(deleteSchedule);
                    }

                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        #endregion

        #region Snapshot Instance Methods

        /// <summary>
        /// Retreives a list of Snapshot Instances from the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <returns>Returns a list of Snapshot Instances from the selected configuration database</returns>
        public static List<SnapshotInstance> ListSnapshotInstance(ConfigConnectionItem configConnectionItem)
        {
            List<SnapshotInstance> snapshotInstances = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Newest ScheduledDateTime first, across all templates and statuses, with no
                    // row limit.
                    snapshotInstances = (from snapshotInstance in context.SnapshotInstances
                                    orderby snapshotInstance.ScheduledDateTime descending
                                    select snapshotInstance).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return snapshotInstances;
        }

        /// <summary>
        /// Returns at most maxRows instances, newest ScheduledDateTime first. Take is applied after
        /// the ordering inside the query, so the database returns only that many rows. When
        /// includeCancelledAndDeleted is false, Cancelled and Deleted rows are filtered out before
        /// the limit. Example: maxRows 10 with 3 cancelled among the 12 newest gives the 10 newest
        /// of the remaining rows.
        /// </summary>
        public static List<SnapshotInstance> ListSnapshotInstanceLastX(ConfigConnectionItem configConnectionItem, int maxRows, bool includeCancelledAndDeleted)
        {
            List<SnapshotInstance> snapshotInstances = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    {
                        if (includeCancelledAndDeleted) // 5 = Cancelled, 4 = Deleted
                        {
                            snapshotInstances = (from snapshotInstance in context.SnapshotInstances
                                         orderby snapshotInstance.ScheduledDateTime descending
                                         select snapshotInstance).Take(maxRows).ToList();
                        }
                        else
                        {
                            snapshotInstances = (from snapshotInstance in context.SnapshotInstances
                                                 where snapshotInstance.Status != (int)ScheduleInstanceStatus.Cancelled && snapshotInstance.Status != (int)ScheduleInstanceStatus.Deleted
                                                 orderby snapshotInstance.ScheduledDateTime descending
                                                 select snapshotInstance).Take(maxRows).ToList();
                        }
                    }
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return snapshotInstances;
        }

        /// <summary>
        /// Used by ProcessScheduledSnapshotInstances at the start of each pass to find instances
        /// left InProgress by an earlier, interrupted run.
        /// </summary>
        public static List<SnapshotInstance> ListSnapshotInstanceThatAreInProgress(ConfigConnectionItem configConnectionItem)
        {
            List<SnapshotInstance> snapshotInstances = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);


                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Ordered newest first; every InProgress row is returned, whatever its
                    // template.
                    snapshotInstances = (from snapshotInstance in context.SnapshotInstances
                                         where snapshotInstance.Status == (int)ScheduleInstanceStatus.InProgress
                                         orderby snapshotInstance.ScheduledDateTime descending
                                         select snapshotInstance).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return snapshotInstances;
        }

        /// <summary>
        /// Lists a tempalte's instances which are scheduled to run in the future
        /// </summary>
        /// <param name="configConnectionItem"></param>
        /// <param name="snapshotTemplateUID"></param>
        /// <returns></returns>
        public static List<SnapshotInstance> ListSnapshotInstanceScheduledToRunInTheFutureForTemplate(ConfigConnectionItem configConnectionItem, Guid snapshotTemplateUID)
        {
            List<SnapshotInstance> snapshotInstances = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);


                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Keeps only instances of this template that are still Scheduled and fall
                    // strictly after the current time, soonest first.
                    // ScheduleNewSnapshotInstancesToProcess counts these to top the template up to
                    // InstancesToScheduleIntoTheFuture.
                    snapshotInstances = (from snapshotInstance in context.SnapshotInstances
                                         where snapshotInstance.SnapshotTemplateUID == snapshotTemplateUID
                                            && snapshotInstance.ScheduledDateTime > DateTime.Now
                                            && snapshotInstance.Status == (int)ScheduleInstanceStatus.Scheduled
                                         orderby snapshotInstance.ScheduledDateTime
                                         select snapshotInstance).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return snapshotInstances;
        }

        public static List<SnapshotInstance> ListSnapshotInstanceScheduledBySchedule(ConfigConnectionItem configConnectionItem, Guid snapshotScheduleUID)
        {
            List<SnapshotInstance> snapshotInstances = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);


                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Reaches the schedule through each instance's SnapshotTemplate association.
                    // There is no time filter, so overdue Scheduled instances are included, and
                    // CancelScheduledSnapshots cancels exactly this set.
                    snapshotInstances = (from snapshotInstance in context.SnapshotInstances
                                         where snapshotInstance.SnapshotTemplate.SnapshotScheduleUID == snapshotScheduleUID
                                            && snapshotInstance.Status == (int)ScheduleInstanceStatus.Scheduled
                                         orderby snapshotInstance.ScheduledDateTime
                                         select snapshotInstance).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return snapshotInstances;
        }


        /// <summary>
        /// Lists all instances which are scheduled to start processing
        /// </summary>
        /// <param name="configConnectionItem">The configuration database connection details</param>
        /// <returns></returns>
        public static List<SnapshotInstance> ListSnapshotInstancesReadyToProcess(ConfigConnectionItem configConnectionItem)
        {
            List<SnapshotInstance> snapshotInstances = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Due means ScheduledDateTime strictly before now and status still Scheduled.
                    // Ascending order lets the oldest due instance run first. Once
                    // CreateSnapshotForInstance saves an instance as InProgress, that instance
                    // drops out of this list.
                    snapshotInstances = (from snapshotInstance in context.SnapshotInstances
                                         where snapshotInstance.ScheduledDateTime < DateTime.Now
                                         && snapshotInstance.Status == (int)ScheduleInstanceStatus.Scheduled
                                         orderby snapshotInstance.ScheduledDateTime
                                         select snapshotInstance).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return snapshotInstances;
        }


        /// <summary>
        /// Retreives a list of Snapshot Instances based on the passed in Instance UID, or returns null if not found.
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotInstanceUID">Uniquely identify the Snapshot Instance to retreive</param>
        /// <returns>Returns a Snapshot Instance, or null if the snapshot instance is not found</returns>
        public static SnapshotInstance GetSnapshotInstance(ConfigConnectionItem configConnectionItem, Guid snapshotInstanceUID)
        {
            List<SnapshotInstance> snapshotInstances = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Looks up one instance by UID; returns null below when absent, and the
                    // processing methods use the result without a check.
                    snapshotInstances = (from snapshotInstance in context.SnapshotInstances
                                         where snapshotInstance.SnapshotInstanceUID == snapshotInstanceUID
                                         orderby snapshotInstance.Name
                                         select snapshotInstance).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            if (snapshotInstances.Count > 0)
            {
                return snapshotInstances[0];
            }
            else
                return null;
        }


        /// <summary>
        /// Saves a Snapshot Instance to the Connection Database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="snapshotInstance">Snapshot Instance to save to the selected configuration database</param>
        public static void SaveSnapshotInstance(ConfigConnectionItem configConnectionItem, SnapshotInstance snapshotInstance)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    if (snapshotInstance.SnapshotInstanceUID == Guid.Empty)
                    {
                        // A new instance gets its UID on the caller's object before insert, so new
                        // instances built during scheduling receive their UIDs here.
                        snapshotInstance.SnapshotInstanceUID = Guid.NewGuid();
                        context.SnapshotInstances.InsertOnSubmit(snapshotInstance);
                    }
                    else
                    {
                        SnapshotInstance updateSnapshotInstance = (from item in context.SnapshotInstances
                                                                   where item.SnapshotInstanceUID == snapshotInstance.SnapshotInstanceUID
                                                                   select item).First();

                        // The update path copies the run-state columns (Status, StatusDescription,
                        // percentage and processing times) plus Name, ScheduledDateTime and
                        // SnapshotTemplateUID. CreatedByUserName and CreatedDateTime are kept from
                        // the stored row.
                        updateSnapshotInstance.ModifiedByUserName = snapshotInstance.ModifiedByUserName;
                        updateSnapshotInstance.ModifiedDateTime = snapshotInstance.ModifiedDateTime;
                        updateSnapshotInstance.Name = snapshotInstance.Name;
                        updateSnapshotInstance.OperationPercentageComplete = snapshotInstance.OperationPercentageComplete;
                        updateSnapshotInstance.ProcessingFinishedDateTime = snapshotInstance.ProcessingFinishedDateTime;
                        updateSnapshotInstance.ProcessingStartDateTime = snapshotInstance.ProcessingStartDateTime;
                        updateSnapshotInstance.ScheduledDateTime = snapshotInstance.ScheduledDateTime;
                        updateSnapshotInstance.SnapshotTemplateUID = snapshotInstance.SnapshotTemplateUID;
                        updateSnapshotInstance.Status = snapshotInstance.Status;
                        updateSnapshotInstance.StatusDescription = snapshotInstance.StatusDescription;
                    }

                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// Deletes the finished Snapshot Instances last modified more than the passed in number of days ago from the connection database
        /// </summary>
        /// <param name="connectionItem">Database details to connect to</param>
        /// <param name="olderThanDays">Number of days after which a finished Snapshot Instance is removed</param>
        public static void DeleteSnapshotInstances(ConfigConnectionItem configConnectionItem, int olderThanDays)
        {
            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }
                string connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                              configConnectionItem.SQLDatabaseName,
                                                                              configConnectionItem.WindowsIntegratedSecurity,
                                                                              configConnectionItem.UserName,
                                                                              configConnectionItem.Password);

                // Example: olderThanDays 30 puts the cutoff exactly 30 days before now, time of
                // day included; 0 puts it at the current moment.
                DateTime olderThanDate = DateTime.Now.AddDays(-1 * olderThanDays);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Only Cancelled, Deleted, Deleting and Error instances qualify, and age is
                    // measured by ModifiedDateTime, not creation. Completed, Scheduled and
                    // InProgress instances are kept however old they are. Storage rows belonging
                    // to a purged instance are not removed here.
                    List<SnapshotInstance> deleteSnapshotInstances = (from snapshotInstance in context.SnapshotInstances
                                                                      where snapshotInstance.ModifiedDateTime < olderThanDate
                                                                      && (snapshotInstance.Status == (int)ScheduleInstanceStatus.Cancelled
                                                                          || snapshotInstance.Status == (int)ScheduleInstanceStatus.Deleted
                                                                          || snapshotInstance.Status == (int)ScheduleInstanceStatus.Deleting
                                                                          || snapshotInstance.Status == (int)ScheduleInstanceStatus.Error)
                                                                      select snapshotInstance).ToList();

                    foreach (SnapshotInstance deleteSnapshotInstance in deleteSnapshotInstances)
                    {
                        context.SnapshotInstances.DeleteOnSubmit(deleteSnapshotInstance);
                    }

                    context.SubmitChanges();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        #endregion 

        #region Private Methods

        /// <summary>
        /// Maps a SQL error text to friendly text by checking which stored SQLConstraintName values
        /// appear inside it, using ordinal, case-sensitive String.Contains. Every
        /// SnapshotErrorMessages row is read and matched in memory.
        /// </summary>
        public static string GetSnapshotConfigurationErrorMessage(ConfigConnectionItem configConnectionItem, string sqlErrorMessage)
        {
            List<SnapshotErrorMessage> allErrorMessages = null;
            List<SnapshotErrorMessage> applicableErrorMessages = new List<SnapshotErrorMessage>();
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    allErrorMessages = (from snapshotErrorMessage in context.SnapshotErrorMessages
                                            select snapshotErrorMessage).ToList();

                    foreach (SnapshotErrorMessage snapshotErrorMessage in allErrorMessages)
                    {
                        // One error text can match several rows, for example when one constraint
                        // name is contained in another; every match is collected.
                        if (sqlErrorMessage.Contains(snapshotErrorMessage.SQLConstraintName))
                        {
                            applicableErrorMessages.Add(snapshotErrorMessage);
                        }
                    }
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            // A single match returns its text as is. No match returns null, which
            // WriteSnapshotError replaces with the exception's own message.
            if (applicableErrorMessages.Count == 1)
            {
                return applicableErrorMessages[0].UserFriendlyErrorMessage;
            }
            else if (applicableErrorMessages.Count > 1) // We have to create a composite message from the errors returned
            {
                string errorMessage = string.Empty;
                foreach (SnapshotErrorMessage message in applicableErrorMessages)
                {
                    // Example: matches 'A' then 'B' build ' or A' and then ' or A or B'; the
                    // Substring below turns that into 'A or B'.
                    errorMessage = string.Format("{0} or {1}", errorMessage, message.UserFriendlyErrorMessage);
                }

                // Drops the four characters of the leading ' or ' that the first pass adds in
                // front of the empty start value.
                return errorMessage.Substring(4);
            }
            else
                return null;
        }

        /// <summary>
        /// Retreives a Snapshot Error Message based on the passed in Snapshot Index name, or returns null if not found.
        /// </summary>
        /// <param name="configConnectionItem">Database details to connect to</param>
        /// <param name="snapshotIndexName">Name of the Snapshot Index to retreive</param>
        /// <returns>Returns a Snapshot Error Message, or null if the snapshot index or error message is not found</returns>
        public static string GetSnapshotInstanceErrorMessage(ConfigConnectionItem configConnectionItem, string snapshotIndexName)
        {
            List<SnapshotIndex> snapshotIndexes = null;
            string connectionString;

            // Unless being connected as the user we need to impersonate the logged in user to manage the current DB type
            try
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.ImpersonateValidUser(configConnectionItem.UserName, configConnectionItem.Password);
                }

                connectionString = DBManager.CreateSqlConnectionString(configConnectionItem.SQLServerName,
                                                                       configConnectionItem.SQLDatabaseName,
                                                                       configConnectionItem.WindowsIntegratedSecurity,
                                                                       configConnectionItem.UserName,
                                                                       configConnectionItem.Password);

                using (SnapshotDBDataContext context = new SnapshotDBDataContext(connectionString))
                {
                    // Matches the index by its configured Name exactly, not by the IX_ name used
                    // in storage. If indexes in different data sets share a name, the first row
                    // returned wins.
                    snapshotIndexes = (from snapshotIndex in context.SnapshotIndexes
                                        where snapshotIndex.Name == snapshotIndexName
                                        select snapshotIndex).ToList();
                }
            }
            finally
            {
                if (configConnectionItem.WindowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            if (snapshotIndexes.Count > 0)
            {
                // Returns null when no index has that name, and may also return null when the
                // index has no ViolationUserMessage.
                return snapshotIndexes[0].ViolationUserMessage;
            }
            else
                return null;
        }

        #region Execution Methods

        /// <summary>
        /// Does general clean up of snapshot related Log Entries etc to prevent the SnapShot Configuration Database unnessescarily
        /// growing
        /// </summary>
        public static void CleanUp(ConfigConnectionItem configConnectionItem)
        {
            // Get the configuration settings to find how many days before the logs must be deleted
            SnapshotConfigurationSetting snapshotConfigurationSetting = GetSnapshotConfigurationSetting(configConnectionItem);

            // Example: DaysToKeepLogEntries 14 puts the cutoff 14 days before now. The same day
            // count is reused for instances in DeleteSnapshotInstances, so logs and finished
            // instances share one retention period.
            DateTime deleteLogsOlderThanDateTime = DateTime.Now.AddDays(-1 * snapshotConfigurationSetting.DaysToKeepLogEntries);

            // This Verbose entry is written before the purge and stamped with the current time, so
            // it survives the deletion it announces.
            WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Log, Guid.Empty, LogEntrySeverity.Verbose,
                                "Cleaning up Log Entries", string.Format("Deleting Log entries created before '{0}'", deleteLogsOlderThanDateTime.ToLongDateString()));

            // Log entries created before the cutoff are removed first, then eligible instances by
            // their ModifiedDateTime.
            DeleteSnapshotLog(configConnectionItem, deleteLogsOlderThanDateTime);

            DeleteSnapshotInstances(configConnectionItem, snapshotConfigurationSetting.DaysToKeepLogEntries);
        }

        /// <summary>
        /// Deletes the Snapshot data of an Instance, the Instance contains a link back to the appropriate Template
        /// then the Snapshot data is deleted per DataSet within the Template
        /// </summary>
        /// <param name="snapshotInstanceUID">The UID of the Snapshot Instance to delete, contains a refernce back to the Template which will be used</param>
        public static void DeleteSnapshotForInstance(ConfigConnectionItem configConnectionItem, Guid snapshotInstanceUID)
        {
            // GetSnapshotInstance returns null for an unknown UID, and the next line reads
            // SnapshotTemplateUID from the result, so the UID must exist.
            SnapshotInstance snapshotInstance = GetSnapshotInstance(configConnectionItem, snapshotInstanceUID);
            SnapshotTemplate snapshotTemplate = GetSnapshotTemplate(configConnectionItem, snapshotInstance.SnapshotTemplateUID);

            string message = string.Format("Deleting Snapshot for SnapshotInstance '{0}'", snapshotInstance.Name);
            // This entry is written before the status check, so a refused delete of a running
            // instance still leaves it in the log.
            WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, LogEntrySeverity.Information,
                                message, string.Empty);

            // Thrown outside the try, so this exception reaches the caller directly and the
            // instance record is not changed.
            if (snapshotInstance.Status == (int)ScheduleInstanceStatus.InProgress)
            {
                throw new ApplicationException("You cannot delete a Snapshot Instance while it is in progress. Please wait until it has finished or failed and then delete it.");
            }

            try
            {
                // Captured so that ProcessingStartDateTime records this delete run, replacing the
                // time of the earlier snapshot run.
                DateTime startDateTime = DateTime.Now;

                message = string.Format("Deleting snapshot for Instance '{0}'", snapshotInstance.Name);
                WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstance.SnapshotInstanceUID, LogEntrySeverity.Information,
                                    message, string.Empty);

                // Now we delete each DataSet's snapshot data
                List<SnapshotDataSet> dataSets = ListSnapshotTemplateDataSets(configConnectionItem, snapshotInstance.SnapshotTemplateUID);

                // Data sets are taken in Name order from ListSnapshotTemplateDataSets; each
                // enabled one has its rows for this instance removed in turn.
                foreach (SnapshotDataSet dataSet in dataSets)
                {
                    // A disabled DataSet's snapshot table was dropped when it was disabled
                    if (!dataSet.Enabled)
                    {
                        continue;
                    }

                    message = string.Format("Deleting DataSet '{0}' snapshot.", dataSet.TargetTableName);
                    WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, LogEntrySeverity.Information, message, string.Empty);

                    // Removes this instance's rows from one data set's storage table. The first
                    // failure throws out of the loop, so data sets later in the list keep their
                    // rows and the catch below marks the instance Error.
                    DeleteSnapshotForDataSet(configConnectionItem, dataSet.SnapshotDataSetUID, snapshotInstance.SnapshotInstanceUID);

                    message = string.Format("Completed deletion of snapshot DataSet '{0}'.", dataSet.TargetTableName);
                    WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, LogEntrySeverity.Information, message, string.Empty);
                }

                message = string.Format("Reporting Instance snapshot '{0}' as completed.", snapshotInstance.Name);
                WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstance.SnapshotInstanceUID, LogEntrySeverity.Information, message, string.Empty);

                // Thread.CurrentPrincipal records who ran the delete. The instance row is kept
                // with status Deleted, so it stays in lists until DeleteSnapshotInstances purges
                // it by age.
                snapshotInstance.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotInstance.ModifiedDateTime = DateTime.Now;
                snapshotInstance.ProcessingStartDateTime = startDateTime;
                snapshotInstance.ProcessingFinishedDateTime = DateTime.Now;
                snapshotInstance.OperationPercentageComplete = 100;
                snapshotInstance.Status = (int)ScheduleInstanceStatus.Deleted;
                snapshotInstance.StatusDescription = "Deleted";
                SaveSnapshotInstance(configConnectionItem, snapshotInstance);
            }
            catch (Exception exception)
            {
                // The data-set step has already logged its own error before rethrowing, so a
                // failure produces two entries: the data-set one and this one, whose details carry
                // the wrapped inner exception.
                WriteSnapshotError(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, exception, string.Empty);
                snapshotInstance.ProcessingFinishedDateTime = DateTime.Now;
                snapshotInstance.Status = (int)ScheduleInstanceStatus.Error;
                snapshotInstance.StatusDescription = string.Format("Error deleting snapshot : {0}", exception.Message);
                // The error state is saved through the same update path; if this save fails too,
                // that exception reaches the caller.
                SaveSnapshotInstance(configConnectionItem, snapshotInstance);
            }
        }

        /// <summary>
        /// Creates a specific Snapshot for an Instance, the Instance contains a link back to the appropriate Template
        /// then the Snapshot is created per DataSet within the Template
        /// </summary>
        /// <param name="snapshotInstanceUID">The UID of the Snapshot Instance to create, contains a refernce back to the Template which will be used</param>
        public static void CreateSnapshotForInstance(ConfigConnectionItem configConnectionItem, Guid snapshotInstanceUID)
        {
            // GetSnapshotInstance returns null for an unknown UID and the next line reads from it,
            // so only existing instances can be processed.
            SnapshotInstance snapshotInstance = GetSnapshotInstance(configConnectionItem, snapshotInstanceUID);
            SnapshotTemplate snapshotTemplate = GetSnapshotTemplate(configConnectionItem, snapshotInstance.SnapshotTemplateUID);

            string message = string.Format("Creating Snapshot for SnapshotInstance '{0}'", snapshotInstance.Name);
            WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, LogEntrySeverity.Information,
                                message, string.Empty);

            try
            {
                // The instance is saved as InProgress at 1 percent before any data is read. That
                // status makes DeleteSnapshotForInstance refuse it and lets the next
                // ProcessScheduledSnapshotInstances pass recognise an interrupted run.
                snapshotInstance.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotInstance.ModifiedDateTime = DateTime.Now;
                snapshotInstance.ProcessingStartDateTime = DateTime.Now;
                snapshotInstance.OperationPercentageComplete = 1;
                snapshotInstance.Status = (int)ScheduleInstanceStatus.InProgress;
                snapshotInstance.StatusDescription = "Starting...";
                SaveSnapshotInstance(configConnectionItem, snapshotInstance);

                message = string.Format("Started snapshot for Instance '{0}'", snapshotInstance.Name);
                WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstance.SnapshotInstanceUID, LogEntrySeverity.Information,
                                    message, string.Empty);

                // A disabled template ends the run as Completed rather than Error, with the reason
                // in StatusDescription. Neither the template's ExecutionStatus nor the instance's
                // percentage and finish time change on this path.
                if (!snapshotTemplate.Enabled)
                {
                    message = string.Format("Aborting Snapshot for SnapshotInstanceUID = '{0}' because the template '{1}' is disabled.",
                        snapshotInstanceUID, snapshotTemplate.Name);
                    WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, LogEntrySeverity.Warning,
                                        message, string.Empty);
                    snapshotInstance.Status = (int)ScheduleInstanceStatus.Completed;
                    snapshotInstance.StatusDescription = string.Format("Nothing to do because the template '{0}' is disabled", snapshotTemplate.Name);
                    SaveSnapshotInstance(configConnectionItem, snapshotInstance);
                    return;
                }

                // Name the Template / DataSets / indexes as in progress thus stopping modifications while running
                message = string.Format("Updating Template '{0}' Status to In Progress", snapshotTemplate.Name);
                WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Template, snapshotTemplate.SnapshotTemplateUID, LogEntrySeverity.Information,
                                    message, string.Empty);
                // Saving through SaveSnapshotTemplate writes every editable column from the copy
                // loaded at the start of this method, not only ExecutionStatus.
                snapshotTemplate.ExecutionStatus = 1; // 1 = in progress, 2 = completed
                SaveSnapshotTemplate(configConnectionItem, snapshotTemplate);

                // Now we execute each enabled DataSet by delegating it for processing
                List<SnapshotDataSet> dataSets = ListSnapshotTemplateDataSets(configConnectionItem, snapshotInstance.SnapshotTemplateUID);

                // Data sets run one after another in Name order, and disabled ones are skipped
                // without a log entry.
                foreach (SnapshotDataSet dataSet in dataSets)
                {
                    if (!dataSet.Enabled)
                    {
                        continue;
                    }

                    message = string.Format("Starting DataSet '{0}' snapshot.", dataSet.TargetTableName);
                    WriteSnapshotLog(configConnectionItem, SnapshotEntityType.DataSet, dataSet.SnapshotDataSetUID, LogEntrySeverity.Information, message, string.Empty);

                    // Any failure inside a data set throws out of the loop into the catch below.
                    // Data sets stored earlier in this run keep the rows they inserted.
                    CreateSnapshotForDataSet(configConnectionItem, dataSet.SnapshotDataSetUID, snapshotInstance.SnapshotInstanceUID);

                    message = string.Format("Completed DataSet '{0}' snapshot.", dataSet.TargetTableName);
                    WriteSnapshotLog(configConnectionItem, SnapshotEntityType.DataSet, dataSet.SnapshotDataSetUID, LogEntrySeverity.Information, message, string.Empty);
                }

                message = string.Format("Reporting Instance snapshot '{0}' as completed.", snapshotInstance.Name);
                WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstance.SnapshotInstanceUID, LogEntrySeverity.Information,
                                    message, string.Empty);
                // The percentage moves from 1 straight to 100; it is not updated per data set.
                snapshotInstance.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotInstance.ModifiedDateTime = DateTime.Now;
                snapshotInstance.ProcessingFinishedDateTime = DateTime.Now;
                snapshotInstance.OperationPercentageComplete = 100;
                snapshotInstance.Status = (int)ScheduleInstanceStatus.Completed;
                snapshotInstance.StatusDescription = "Completed";
                SaveSnapshotInstance(configConnectionItem, snapshotInstance);

                message = string.Format("Updating Template '{0}' status as Completed.", snapshotTemplate.Name);
                WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Template, snapshotTemplate.SnapshotTemplateUID, LogEntrySeverity.Information,
                                    message, string.Empty);
                // Marks the template completed, following the status values given above.
                snapshotTemplate.ExecutionStatus = 2;
                SaveSnapshotTemplate(configConnectionItem, snapshotTemplate);
            }
            catch (Exception exception)
            {
                // StatusDescription receives only the outer message, which for data-set failures
                // is the ApplicationException text that names the table. The full exception chain
                // goes to the log through WriteSnapshotError.
                WriteSnapshotError(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, exception, string.Empty);
                snapshotInstance.ProcessingFinishedDateTime = DateTime.Now;
                snapshotInstance.Status = (int)ScheduleInstanceStatus.Error;
                snapshotInstance.StatusDescription = exception.Message;
                SaveSnapshotInstance(configConnectionItem, snapshotInstance);

                // Make sure the Template status is reflected too
                snapshotTemplate.ExecutionStatus = 3;
                // The template is saved with ExecutionStatus 3 whenever this catch runs, including
                // failures that happened before it was set to in progress.
                SaveSnapshotTemplate(configConnectionItem, snapshotTemplate);
            }
        }

        /// <summary>
        /// Deletes the Snapshot data of a DataSet for a specific SnapshotInstanceUID
        /// </summary>
        /// <param name="snapshotDataSetUID">The UID of the Snapshot DataSet whose data is deleted</param>
        /// <param name="snapshotInstanceUID">The UID associated with this Snapshot Instance</param>
        private static void DeleteSnapshotForDataSet(ConfigConnectionItem configConnectionItem, Guid snapshotDataSetUID, Guid snapshotInstanceUID)
        {
            // Returns null for an unknown UID, and the next line reads Enabled from the result, so
            // the data set must exist.
            SnapshotDataSet snapshotDataSet = GetSnapshotDataSet(configConnectionItem, snapshotDataSetUID);

            // Callers skip disabled data sets before calling, so this throw only fires when the
            // flag changed between the listing and this call.
            if (!snapshotDataSet.Enabled)
            {
                throw new ApplicationException(string.Format("The Snapshot DataSet '{0}' is not enabled.", snapshotDataSet.Name));
            }

            string message = string.Format("Deleting Snapshot Instance data for DataSet '{0}', InstanceUID = '{1}'.",
                snapshotDataSet.TargetTableName, snapshotInstanceUID);
            WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, LogEntrySeverity.Information,
                                message, string.Empty);
            // The table name is put inside brackets in the statement text, while the instance UID
            // is sent as a typed parameter. Example: TargetTableName Sales gives DELETE FROM
            // dbo.[Sales] WHERE SnapshotInstanceUID = @SnapshotInstanceUID.
            string deleteStatement = string.Format("DELETE FROM dbo.[{0}] WHERE SnapshotInstanceUID = @SnapshotInstanceUID", snapshotDataSet.TargetTableName);

            // Storage is resolved in the chain data set, template, storage, credential. Each Get
            // returns null when its row is missing and is used at once, so the whole chain must
            // exist.
            SnapshotTemplate snapshotTemplate = GetSnapshotTemplate(configConnectionItem, snapshotDataSet.SnapshotTemplateUID);
            SnapshotStorage snapshotStorage = GetSnapshotStorage(configConnectionItem, snapshotTemplate.SnapshotStorageUID);
            UnSecuredCredential snapshotCredential = GetSnapshotCredential(configConnectionItem, snapshotStorage.SnapshotCredentialUID);

            // The Windows credential type means both impersonating the stored credential and
            // asking CreateSqlConnectionString for integrated security. Otherwise no impersonation
            // happens and the user name and password go into the connection string.
            bool impersonateForStorage = snapshotStorage.CredentialType == (int)SQLAuthenticationType.Windows;

            message = string.Format("Starting to delete instance data from dataset '{0}'", snapshotDataSet.TargetTableName);
            WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, LogEntrySeverity.Information, message, string.Empty);

            // The exception is parked here rather than thrown, so the finally can undo storage
            // impersonation first. The error is then logged after that, through the configuration
            // connection's own settings.
            Exception rethrow = null;

            try
            {
                // Impersonate to make the connection to the DB
                if (impersonateForStorage)
                {
                    Impersonator.ImpersonateValidUser(snapshotCredential.UserName, snapshotCredential.Password);
                }

                string storeConnectionString = DBManager.CreateSqlConnectionString(snapshotStorage.SQLServerName,
                                                                            snapshotStorage.SQLDatabaseName,
                                                                                impersonateForStorage,
                                                                            snapshotCredential.UserName,
                                                                            snapshotCredential.Password);

                using (SqlConnection storeConnection = new SqlConnection(storeConnectionString))
                {
                    storeConnection.Open();

                    // Delete the existing records
                        using (SqlCommand command = storeConnection.CreateCommand())
                        {
                            command.CommandText = deleteStatement;
                            command.CommandType = CommandType.Text;
                            command.Parameters.Add(new SqlParameter("@SnapshotInstanceUID", SqlDbType.UniqueIdentifier));
                            command.Parameters["@SnapshotInstanceUID"].SqlValue = snapshotInstanceUID;
                            // Removes all of this instance's rows in one statement; zero matching
                            // rows is not an error.
                            command.ExecuteNonQuery();
                        }
                    

                    storeConnection.Close();
                }
            }
            catch (Exception exception)
            {
                rethrow = exception;
            }
            finally
            {
                if (impersonateForStorage)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            if (rethrow != null)
            {
                WriteSnapshotError(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, rethrow, string.Empty);
                // The original exception becomes InnerException, so the caller's own
                // WriteSnapshotError includes its message and stack.
                throw new ApplicationException(string.Format("An error occurred deleting from the Snapshot dataset table '{0}'",
                    snapshotDataSet.TargetTableName), rethrow);
            }

            message = string.Format("Finished deleting Instance from dataset '{0}'", snapshotDataSet.TargetTableName);
            WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, LogEntrySeverity.Information, message, string.Empty);
        }

        /// <summary>
        /// Creates a specific Snapshot for a DataSet and specific SnapshotInstanceUID
        /// </summary>
        /// <param name="snapshotDataSetUID">The UID of the Snapshot DataSet to store</param>
        /// <param name="snapshotInstanceUID">The UID associated with this Snapshot Instance</param>
        private static void CreateSnapshotForDataSet(ConfigConnectionItem configConnectionItem, Guid snapshotDataSetUID, Guid snapshotInstanceUID)
        {
            // Returns null for an unknown UID, and Enabled is read from the result at once, so the
            // data set must exist.
            SnapshotDataSet snapshotDataSet = GetSnapshotDataSet(configConnectionItem, snapshotDataSetUID);

            if (!snapshotDataSet.Enabled)
            {
                throw new ApplicationException(string.Format("The Snapshot DataSet '{0}' is not enabled.", snapshotDataSet.Name));
            }

            string message = string.Format("Reading DataRows for DataSet '{0}'.", snapshotDataSet.TargetTableName);
            WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, LogEntrySeverity.Information,
                                message, string.Empty);
            // Get the data from the DataSource
            DataTable dataTable = ReadDataSourceDataTable(configConnectionItem, snapshotDataSet);
            // The source columns drive the INSERT column list. They must carry the same names as
            // the storage table's data columns, because values are later looked up by target
            // column name.
            DataColumnCollection columns = dataTable.Columns;

            message = string.Format("Got '{0}' DataRows, Now we are creating a SQL Insert command for DataSet '{1}'.", dataTable.Rows.Count,
                snapshotDataSet.TargetTableName);
            WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, LogEntrySeverity.Information, message, string.Empty);

            // Construct the insert statement based on the data table and passed in TargetTableName
            string insertStatement = CreateSnapshotInsertCommand(snapshotDataSet.TargetTableName, columns);

            message = string.Format("Got insert statment for dataset '{0}'",
                snapshotDataSet.TargetTableName);
            // The generated INSERT text is kept in the log details so a failing statement can be
            // read back from the log.
            WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, LogEntrySeverity.Information,
                                message, string.Format("Insert Statement is {0}{1}", Environment.NewLine, insertStatement));

            // Resolves data set, template, storage and credential, as in DeleteSnapshotForDataSet;
            // each link must exist.
            SnapshotTemplate snapshotTemplate = GetSnapshotTemplate(configConnectionItem, snapshotDataSet.SnapshotTemplateUID);
            SnapshotStorage snapshotStorage = GetSnapshotStorage(configConnectionItem, snapshotTemplate.SnapshotStorageUID);
            UnSecuredCredential snapshotCredential = GetSnapshotCredential(configConnectionItem, snapshotStorage.SnapshotCredentialUID);

            // The Windows credential type means both impersonation and integrated security for the
            // storage connection; any other type uses the stored user name and password in the
            // connection string.
            bool impersonateForStorage = snapshotStorage.CredentialType == (int)SQLAuthenticationType.Windows;

            message = string.Format("Starting to store dataset '{0}'", snapshotDataSet.TargetTableName);
            WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, LogEntrySeverity.Information, message, string.Empty);

            // As in the delete path, the exception is held so impersonation is undone before
            // anything is logged.
            Exception rethrow = null;

            try
            {
                // Impersonate to make the connection to the DB
                if (impersonateForStorage)
                {
                    Impersonator.ImpersonateValidUser(snapshotCredential.UserName, snapshotCredential.Password);
                }

                string storeConnectionString = DBManager.CreateSqlConnectionString(snapshotStorage.SQLServerName,
                                                                            snapshotStorage.SQLDatabaseName,
                                                                                impersonateForStorage,
                                                                            snapshotCredential.UserName,
                                                                            snapshotCredential.Password);

                using (SqlConnection storeConnection = new SqlConnection(storeConnectionString))
                {
                    storeConnection.Open();

                    // First retrieve the schema for the storage table
                    DataTable dataTableSchema = null;
                    // SELECT TOP 1 * is used only to get the storage table's schema.
                    // GetSchemaTable returns one row per target column in table order, including
                    // RowUID and SnapshotInstanceUID; no data rows are read.
                    using (SqlCommand command = storeConnection.CreateCommand())
                    {
                        command.CommandText = string.Format("SELECT TOP 1 * FROM dbo.[{0}]", snapshotDataSet.TargetTableName);
                        command.CommandType = CommandType.Text;
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            dataTableSchema = reader.GetSchemaTable();
                        }
                    }

                    using (SqlCommand command = storeConnection.CreateCommand())
                    {
                        command.CommandText = insertStatement;
                        command.CommandType = CommandType.Text;

                        int i = 0;
                        int upperbound = columns.Count;
                        command.Parameters.Clear();
                        // @RowUID and @SnapshotInstanceUID are added first. The loop below then
                        // starts at schema row 2, assuming the first two target columns are RowUID
                        // and SnapshotInstanceUID, which is the layout CreateSnapshotTable
                        // produces.
                        command.Parameters.Add(new SqlParameter("@RowUID", SqlDbType.UniqueIdentifier));
                        command.Parameters.Add(new SqlParameter("@SnapshotInstanceUID", SqlDbType.UniqueIdentifier));
                        i = 2;
                        upperbound = dataTableSchema.Rows.Count;
                        while (i < upperbound)
                        {
                            DataRow schemaRow = dataTableSchema.Rows[i];
                            // The target column at schema row i becomes @P(i-2), typed by
                            // GetSqlDBType from the target schema, which throws for .NET types it
                            // does not map. Example: columns RowUID, SnapshotInstanceUID, Name,
                            // Amount give @P0 for Name and @P1 for Amount.
                            command.Parameters.Add(new SqlParameter(string.Format("@P{0}", i-2), GetSqlDBType(schemaRow)));
                            i++;
                        }

                        // Set once before the row loop, so every row inserted by this command
                        // carries the same instance UID.
                        command.Parameters["@SnapshotInstanceUID"].SqlValue = snapshotInstanceUID;

                        string targetColumnName;
                        // One INSERT per source row on the same command, overwriting the parameter
                        // values each time; an empty source table inserts nothing and only the
                        // schema read takes place.
                        foreach (DataRow row in dataTable.Rows)
                        {
                            i = 0;
                            int countOfSnapshotColumnsAdded = 0;
                            while (i < upperbound)
                            {
                                DataRow schemaRow = dataTableSchema.Rows[i];
                                // The loop walks target columns, not source columns, so each row's
                                // values are fetched in the storage table's column order.
                                targetColumnName = schemaRow["ColumnName"].ToString();
                                if (targetColumnName == "RowUID")
                                {
                                    // A fresh RowUID per row gives every stored row its own value
                                    // for the clustered primary key.
                                    command.Parameters["@RowUID"].SqlValue = Guid.NewGuid();
                                }
                                else if (targetColumnName == "SnapshotInstanceUID")
                                {
                                    // Do nothing because we are setting this automatically
                                }
                                else if (countOfSnapshotColumnsAdded >= 0)
                                {
                                    // The value is taken from the source row by the target
                                    // column's name, while the INSERT text pairs @Pk with the k-th
                                    // source column. The two agree only when the source query
                                    // returns its columns in the target table's order, which holds
                                    // when the table was built from this query's schema. A target
                                    // column missing from the source makes the row indexer throw.
                                    command.Parameters[string.Format("@P{0}", countOfSnapshotColumnsAdded)].SqlValue = row[targetColumnName];
                                    countOfSnapshotColumnsAdded++;
                                }

                                i++;
                            }

                            // Each row is sent with its own ExecuteNonQuery on the already open
                            // connection.
                            command.ExecuteNonQuery();
                        }
                    }

                    storeConnection.Close();
                }
            }
            catch (Exception exception)
            {
                rethrow = exception;
            }
            finally
            {
                if (impersonateForStorage)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            // The failure is logged against the instance and then rethrown wrapped, which sends
            // CreateSnapshotForInstance into its catch block.
            if (rethrow != null)
            {
                WriteSnapshotError(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, rethrow, string.Empty);
                throw new ApplicationException(string.Format("An error occurred populating the Snapshot dataset table '{0}'", snapshotDataSet.TargetTableName), rethrow);
            }

            message = string.Format("Finished storing dataset '{0}'", snapshotDataSet.TargetTableName);
            WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, snapshotInstanceUID, LogEntrySeverity.Information,
                                message, string.Empty);
        }

        private static string CreateSnapshotInsertCommand(string targetTableName, DataColumnCollection columns)
        {
            StringBuilder insertStatement = new StringBuilder();

            insertStatement.AppendLine(string.Format("INSERT INTO [dbo].[{0}]", targetTableName));
            insertStatement.AppendLine("([RowUID]");
            insertStatement.AppendLine(",[SnapshotInstanceUID]");

            DataColumn column;
            int i = 0;
            int upperbound = columns.Count;
            while (i < upperbound)
            {
                column = columns[i];
                // The last column carries the closing parenthesis of the column list; the columns
                // before it do not.
                if (i + 1 < upperbound)
                {
                    insertStatement.AppendLine(string.Format(",[{0}]", column.ColumnName));
                }
                else
                {
                    insertStatement.AppendLine(string.Format(",[{0}])", column.ColumnName));
                }

                i++;
            }

            insertStatement.AppendLine("VALUES");
            insertStatement.AppendLine("(@RowUID");
            insertStatement.AppendLine(",@SnapshotInstanceUID");
            // Placeholders are numbered from 0 in source column order, the same numbering
            // CreateSnapshotForDataSet uses when it creates @P parameters from the target schema.
            for (int runner = 0; runner < upperbound; runner++)
            {
                insertStatement.AppendLine(string.Format(",@P{0}", runner));
            }

            // The closing parenthesis of VALUES goes on its own line after the last placeholder.
            insertStatement.AppendLine(")");


            return insertStatement.ToString();
        }

        /// <summary>
        /// Loads the DataSource for the DataSet and returns it for storage
        /// </summary>
        /// <param name="configConnectionItem">Database connection credentials</param>
        /// <param name="snapshotDataSet">The DataSet to load the DataSource for</param>
        /// <returns>Returns a populated DataTable, or throws an exception</returns>
        private static DataTable ReadDataSourceDataTable(ConfigConnectionItem configConnectionItem, SnapshotDataSet snapshotDataSet)
        {
            // Resolves the data set's source and that source's credential; both are used without
            // checks, so both rows must exist.
            SnapshotDataSource snapshotDataSource = GetSnapshotDataSource(configConnectionItem, snapshotDataSet.SnapshotDataSourceUID);
            UnSecuredCredential snapshotCredential = GetSnapshotCredential(configConnectionItem, snapshotDataSource.SnapshotCredentialUID);

            // The Windows type for the data source means the query runs under the impersonated
            // credential; the connection string itself comes from the data source row.
            bool impersonateForDataSource = snapshotDataSource.CredentialType == (int)DataSourceAuthenticationType.Windows;

            DataTable dataTable = new DataTable();
            Exception rethrow = null;

            try
            {
                // Impersonate to make the data source connection
                if (impersonateForDataSource)
                {
                    Impersonator.ImpersonateValidUser(snapshotCredential.UserName, snapshotCredential.Password);
                }

                string dataSourceConnectionString = snapshotDataSource.DataSourceConnectionString;
                // Example: a stored 'Data Source=S;Initial Catalog=D' with user u and password p
                // becomes 'Provider=SQLOLEDB;Data Source=S;Initial Catalog=D;User
                // ID=u;Password=p;'. Other source types use the stored string unchanged.
                if (snapshotDataSource.DataSourceType == (int)DataSourceType.SQL)
                {
                     dataSourceConnectionString = string.Format("Provider=SQLOLEDB;{0};User ID={1};Password={2};", 
                         dataSourceConnectionString, snapshotCredential.UserName, snapshotCredential.Password);
                }


                // OLE DB is used for every source type, so sources other than SQL need a complete
                // OLE DB connection string stored as is.
                using (OleDbConnection dataSourceConnection = new OleDbConnection(dataSourceConnectionString))
                {
                    dataSourceConnection.Open();

                    using (OleDbCommand dataSourceCommand = dataSourceConnection.CreateCommand())
                    {
                        dataSourceCommand.CommandText = snapshotDataSet.SourceQueryString;
                        dataSourceCommand.CommandType = CommandType.Text;
                        // Minutes are stored but CommandTimeout expects seconds, so 5 becomes 300;
                        // in ADO.NET 0 means the command has no time limit.
                        dataSourceCommand.CommandTimeout = snapshotDataSet.SourceQueryTimeoutMinutes * 60;
                        using (OleDbDataReader dataSourceReader = dataSourceCommand.ExecuteReader())
                        {
                            // DataTable.Load reads the whole result set into memory; column names
                            // and order come straight from the query.
                            dataTable.Load(dataSourceReader);
                        }
                    }

                    dataSourceConnection.Close();
                }
            }
            catch (Exception exception)
            {
                rethrow = exception;
            }
            finally
            {
                if (impersonateForDataSource)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            // Logged against the data set rather than the instance, then rethrown wrapped with the
            // data set's Name, which ends the data set's snapshot before any storage work starts.
            if (rethrow != null)
            {
                WriteSnapshotError(configConnectionItem, SnapshotEntityType.DataSet, snapshotDataSet.SnapshotDataSetUID, rethrow, string.Empty);
                throw new ApplicationException(string.Format("An error occurred reading dataset source data. DataSet Name = '{0}'", snapshotDataSet.Name), rethrow);
            }

            return dataTable;
        }

        /// <summary>
        /// Runs the source query only to take its result schema: one row per column with
        /// ColumnName, DataType, ProviderType, NumericPrecision, NumericScale, IsLong, ColumnSize
        /// and AllowDBNull, which CreateSnapshotTable turns into column definitions. Unlike
        /// ReadDataSourceDataTable it has no catch, so errors propagate unlogged after
        /// impersonation has been undone.
        /// </summary>
        private static DataTable ReadDataSourceSchemaDataTable(ConfigConnectionItem configConnectionItem, SnapshotDataSet snapshotDataSet)
        {
            SnapshotDataSource snapshotDataSource = GetSnapshotDataSource(configConnectionItem, snapshotDataSet.SnapshotDataSourceUID);
            UnSecuredCredential snapshotCredential = GetSnapshotCredential(configConnectionItem, snapshotDataSource.SnapshotCredentialUID);

            bool impersonateForDataSource = snapshotDataSource.CredentialType == (int)DataSourceAuthenticationType.Windows;

            DataTable dataTable = null;

            try
            {
                // Impersonate to make the data source connection
                if (impersonateForDataSource)
                {
                    Impersonator.ImpersonateValidUser(snapshotCredential.UserName, snapshotCredential.Password);
                }

                string dataSourceConnectionString = snapshotDataSource.DataSourceConnectionString;
                // Same connection string rule as in ReadDataSourceDataTable, so the schema and the
                // data come from the same connection.
                if (snapshotDataSource.DataSourceType == (int)DataSourceType.SQL)
                {
                    dataSourceConnectionString = string.Format("Provider=SQLOLEDB;{0};User ID={1};Password={2};",
                        dataSourceConnectionString, snapshotCredential.UserName, snapshotCredential.Password);
                }

                using (OleDbConnection dataSourceConnection = new OleDbConnection(dataSourceConnectionString))
                {
                    dataSourceConnection.Open();

                    using (OleDbCommand dataSourceCommand = dataSourceConnection.CreateCommand())
                    {
                        dataSourceCommand.CommandText = snapshotDataSet.SourceQueryString;
                        dataSourceCommand.CommandType = CommandType.Text;
                        dataSourceCommand.CommandTimeout = snapshotDataSet.SourceQueryTimeoutMinutes * 60;
                        using (OleDbDataReader dataSourceReader = dataSourceCommand.ExecuteReader())
                        {
                            // The reader is disposed without reading rows, but ExecuteReader has
                            // still run the query on the source.
                            dataTable = dataSourceReader.GetSchemaTable();
                        }
                    }

                    dataSourceConnection.Close();
                }
            }
            finally
            {
                if (impersonateForDataSource)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Turns one source schema row into a SQL Server column type plus nullability for CREATE
        /// TABLE. Examples: a decimal with precision 18 and scale 2 gives '[decimal](18, 2)', a
        /// non-long string of size 50 gives '[nvarchar](50)', and any type not listed, such as
        /// System.Double, falls back to '[ntext]'.
        /// </summary>
        private static string ConvertOleDbTypeToSQLType(DataRow schemaRow, bool isUniqueKeyField)
        {
            // See http://msdn.microsoft.com/en-us/library/aa197548%28v=office.10%29.aspx

            string sqlType = string.Empty;

            switch (schemaRow["DataType"].ToString())
            {
                case "System.Guid":
                        sqlType = "[uniqueidentifier]";
                        break;
                case "System.DateTime" :
                        sqlType = "[datetime]";
                        break;
                case "System.Boolean":
                        sqlType = "[bit]";
                        break;
                case "System.Decimal":
                        // Decimals whose ProviderType equals OleDbType.Currency become [money];
                        // all other decimals keep the source's precision and scale.
                        if (Convert.ToInt32(schemaRow["ProviderType"].ToString()) == (int)OleDbType.Currency)
                        {
                            sqlType = "[money]";
                        }
                        else
                        {
                            sqlType = string.Format("[decimal]({0}, {1})", schemaRow["NumericPrecision"].ToString(), schemaRow["NumericScale"].ToString());
                        }
                        break;
                case "System.Int32":
                        sqlType = "[int]";
                        break;
                case "System.String":
                        // A long string column becomes [ntext]; other strings take the source
                        // ColumnSize as their nvarchar length.
                        if (Convert.ToBoolean(schemaRow["IsLong"]))
                        {
                            sqlType = "[ntext]";
                        }
                        else
                        {
                            sqlType = string.Format("[nvarchar]({0})", schemaRow["ColumnSize"].ToString());
                        }
                        break;
                default:
                        sqlType = "[ntext]";
                        break;
            }

            // Columns named in any of the data set's indexes are forced NOT NULL whatever the
            // source says; other columns follow AllowDBNull. Example: a nullable 'Code' used in an
            // index becomes '[nvarchar](50) NOT NULL'.
            if (isUniqueKeyField)
            {
                sqlType = string.Format("{0} NOT NULL", sqlType);
            }
            else if (Convert.ToBoolean(schemaRow["AllowDBNull"].ToString()) == true)
            {
                sqlType = string.Format("{0} NULL", sqlType);
            }
            else
            {
                sqlType = string.Format("{0} NOT NULL", sqlType);
            }

            return sqlType;
        }

        /// <summary>
        /// Chooses the SqlParameter type for a storage column from its schema row.
        /// CreateSnapshotForDataSet passes the storage table's schema rows here, not the source's.
        /// Types outside the listed .NET types throw ApplicationException, which stops that data
        /// set before any row is written because parameters are built first.
        /// </summary>
        private static SqlDbType GetSqlDBType(DataRow schemaRow)
        {
            // See http://msdn.microsoft.com/en-us/library/aa197548%28v=office.10%29.aspx

            switch (schemaRow["DataType"].ToString())
            {
                case "System.Guid":
                    return SqlDbType.UniqueIdentifier;
                case "System.DateTime":
                    return SqlDbType.DateTime;
                case "System.Boolean":
                    return SqlDbType.Bit;
                case "System.Decimal":
                    // A ProviderType of 6 selects Money; any other decimal is sent as Decimal.
                    if (Convert.ToInt32(schemaRow["ProviderType"].ToString()) == 6)
                    {
                        return SqlDbType.Money;
                    }
                    else
                    {
                        return SqlDbType.Decimal;
                    }
                case "System.Int32":
                    return SqlDbType.Int;
                case "System.String":
                    // Long strings go as NText, all others as NVarChar with no size set on the
                    // parameter.
                    if (Convert.ToBoolean(schemaRow["IsLong"]))
                    {
                        return SqlDbType.NText;
                    }
                    else
                    {
                        return SqlDbType.NVarChar;
                    }
                default:
                    throw new ApplicationException(string.Format("No conversion to Sql data Type specified for .Net Data Type '{0}'", schemaRow["DataType"].ToString()));
            }
        }

        /// <summary>
        /// Enumerates the snapshotIndexes and populates this object with a List of distinct field names to index
        /// Especially useful if the passed snapshotIndexes are for a specific data set
        /// </summary>
        private static List<string> IndexedFieldNames(List<SnapshotIndex> snapshotIndexes)
        {
            // Collects lower-cased, trimmed, non-blank column names from every given index's
            // FieldNames, each name once and in first-seen order. Example: indexes holding 'Name'
            // newline ' Code ' and 'name' yield ['name', 'code'].
            List<string> fieldNames = new List<string>();
            string[] indexFieldNames;

            foreach (SnapshotIndex snapshotIndex in snapshotIndexes)
            {
                // Splits on Environment.NewLine exactly, so names separated by a different line
                // ending stay together as one entry.
                indexFieldNames = snapshotIndex.FieldNames.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                foreach (string indexFieldName in indexFieldNames)
                {
                    if (indexFieldName.Trim() != string.Empty && !fieldNames.Contains(indexFieldName.ToLower().Trim()))
                    {
                        fieldNames.Add(indexFieldName.ToLower().Trim());
                    }
                }
            }

            return fieldNames;
        }

        /// <summary>
        /// Creates a data set's storage table: RowUID and SnapshotInstanceUID first, then one
        /// column per column of the source query's schema, then the clustered primary key on
        /// RowUID, and finally each enabled index. CreateSnapshotForDataSet relies on this column
        /// layout and order.
        /// </summary>
        public static void CreateSnapshotTable(ConfigConnectionItem configConnectionItem, Guid snapshotDataSetUID)
        {
            SnapshotDataSet snapshotDataSet = GetSnapshotDataSet(configConnectionItem, snapshotDataSetUID);
            List<SnapshotIndex> snapshotIndexes = ListSnapshotIndexes(configConnectionItem, snapshotDataSetUID);

            List<string> fieldNames = IndexedFieldNames(snapshotIndexes); // These fields need to be created as String set members as required
            
            // We need to make sure the snapshot table has the Templates store configured
            SnapshotTemplate snapshotTemplate = GetSnapshotTemplate(configConnectionItem, snapshotDataSet.SnapshotTemplateUID);
            SnapshotStorage snapshotStorage = GetSnapshotStorage(configConnectionItem, snapshotTemplate.SnapshotStorageUID);
            UnSecuredCredential snapshotCredential = GetSnapshotCredential(configConnectionItem, snapshotStorage.SnapshotCredentialUID);

            // As in the other storage methods, the Windows credential type means impersonation
            // plus integrated security for the storage connection.
            bool impersonateForStorage = snapshotStorage.CredentialType == (int)SQLAuthenticationType.Windows;

            try
            {
                int i = 0;
                int upperbound = 0;

                StringBuilder tableStatement = new StringBuilder();
                tableStatement.AppendLine(string.Format("CREATE TABLE [dbo].[{0}](", snapshotDataSet.TargetTableName));
                tableStatement.AppendLine("[RowUID] [uniqueidentifier] NOT NULL,");
                tableStatement.AppendLine("[SnapshotInstanceUID] [uniqueidentifier] NOT NULL,");


                // The source schema is read here, under the data source's own impersonation inside
                // ReadDataSourceSchemaDataTable, before storage impersonation starts below, so the
                // two impersonations never overlap.
                using (DataTable schemaTable = ReadDataSourceSchemaDataTable(configConnectionItem, snapshotDataSet))
                {
                    i = 0;
                    upperbound = schemaTable.Rows.Count;
                    bool isUniqueKeyField = false;

                    while (i < upperbound)
                    {
                        DataRow schemaRow = schemaTable.Rows[i];
                        // Names are compared lower-cased and trimmed, matching how
                        // IndexedFieldNames stores them, so index field names need not match the
                        // source's case.
                        isUniqueKeyField = fieldNames.Contains(schemaRow["ColumnName"].ToString().ToLower().Trim());
                        // Every column line but the last ends with a comma.
                        if (i + 1 < upperbound)
                        {
                            tableStatement.AppendLine(string.Format("[{0}] {1},", schemaRow["ColumnName"].ToString(), ConvertOleDbTypeToSQLType(schemaRow, isUniqueKeyField)));
                        }
                        else
                        {
                            tableStatement.AppendLine(string.Format("[{0}] {1}", schemaRow["ColumnName"].ToString(), ConvertOleDbTypeToSQLType(schemaRow, isUniqueKeyField)));
                        }

                        i++;
                    }
                }
                // Spaces in the table name become underscores in the constraint name: table 'Sales
                // Data' gives PK_Sales_Data. The key is clustered on RowUID.
                tableStatement.AppendLine(string.Format("CONSTRAINT [PK_{0}] PRIMARY KEY CLUSTERED ", snapshotDataSet.TargetTableName.Replace(" ", "_")));
                tableStatement.AppendLine("(");
                tableStatement.AppendLine("	[RowUID] ASC");
                tableStatement.AppendLine(")WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY],");
                tableStatement.AppendLine(") ON [PRIMARY]");

                // Impersonation starts only after the statement text is complete, just before the
                // storage connection is made.
                if (impersonateForStorage)
                {
                    Impersonator.ImpersonateValidUser(snapshotCredential.UserName, snapshotCredential.Password);
                }

                string storeConnectionString = DBManager.CreateSqlConnectionString(snapshotStorage.SQLServerName,
                                                                            snapshotStorage.SQLDatabaseName,
                                                                            impersonateForStorage,
                                                                            snapshotCredential.UserName,
                                                                            snapshotCredential.Password);

                using (SqlConnection storeConnection = new SqlConnection(storeConnectionString))
                {
                    storeConnection.Open();

                    using (SqlCommand storeCommand = storeConnection.CreateCommand())
                    {
                        storeCommand.CommandText = tableStatement.ToString();

                        storeCommand.CommandType = CommandType.Text;
                        storeCommand.ExecuteNonQuery();
                    }

                    storeConnection.Close();
                }
            }
            finally
            {
                if (impersonateForStorage)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            // Indexes are created after the finally, so storage impersonation has already been
            // undone and each CreateSnapshotTableIndex call sets up its own. That method re-reads
            // the index and would skip disabled ones too.
            foreach (SnapshotIndex snapshotIndex in snapshotIndexes)
            {
                if (snapshotIndex.Enabled)
                {
                    CreateSnapshotTableIndex(configConnectionItem, snapshotIndex.SnapshotDataSetIndexUID);
                }
            }
        }


        /// <summary>
        /// Drops a data set's storage table when it exists. The IF EXISTS check against sys.objects
        /// with type U makes a missing table a no-op. Configuration rows for the data set are left
        /// in place.
        /// </summary>
        public static void DeleteSnapshotTable(ConfigConnectionItem configConnectionItem, Guid snapshotDataSetUID)
        {
            SnapshotDataSet snapshotDataSet = GetSnapshotDataSet(configConnectionItem, snapshotDataSetUID);

            // We need to make sure the snapshot table has the Templates store configured
            SnapshotTemplate snapshotTemplate = GetSnapshotTemplate(configConnectionItem, snapshotDataSet.SnapshotTemplateUID);
            SnapshotStorage snapshotStorage = GetSnapshotStorage(configConnectionItem, snapshotTemplate.SnapshotStorageUID);
            UnSecuredCredential snapshotCredential = GetSnapshotCredential(configConnectionItem, snapshotStorage.SnapshotCredentialUID);

            // Reads the same storage credential settings as CreateSnapshotTable, so both reach the
            // table under the same identity.
            bool impersonateForStorage = snapshotStorage.CredentialType == (int)SQLAuthenticationType.Windows;

            try
            {
                StringBuilder tableStatement = new StringBuilder();
                // The table name goes into the statement text as N'[dbo].[name]' for OBJECT_ID and
                // again for DROP TABLE.
                tableStatement.AppendLine(string.Format("IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[{0}]') AND type in (N'U'))", snapshotDataSet.TargetTableName));
                tableStatement.AppendLine(string.Format("DROP TABLE [dbo].[{0}]", snapshotDataSet.TargetTableName));

                if (impersonateForStorage)
                {
                    Impersonator.ImpersonateValidUser(snapshotCredential.UserName, snapshotCredential.Password);
                }

                string storeConnectionString = DBManager.CreateSqlConnectionString(snapshotStorage.SQLServerName,
                                                                            snapshotStorage.SQLDatabaseName,
                                                                            impersonateForStorage,
                                                                            snapshotCredential.UserName,
                                                                            snapshotCredential.Password);

                using (SqlConnection storeConnection = new SqlConnection(storeConnectionString))
                {
                    storeConnection.Open();

                    using (SqlCommand storeCommand = storeConnection.CreateCommand())
                    {
                        storeCommand.CommandText = tableStatement.ToString();

                        storeCommand.CommandType = CommandType.Text;
                        storeCommand.ExecuteNonQuery();
                    }

                    storeConnection.Close();
                }
            }
            finally
            {
                if (impersonateForStorage)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// Asks the storage database whether the index that CreateSnapshotTableIndex would create
        /// exists on the data set's table. Example: index Name 'By Code' is looked up as
        /// 'IX_By_Code'.
        /// </summary>
        public static bool CheckIfSnapshotTableIndexExists(ConfigConnectionItem configConnectionItem, Guid snapshotIndexUID)
        {
            bool found = false;

            SnapshotIndex snapshotIndex = GetSnapshotIndex(configConnectionItem, snapshotIndexUID);
            SnapshotDataSet snapshotDataSet = GetSnapshotDataSet(configConnectionItem, snapshotIndex.SnapshotDataSetUID);

            // We need to make sure the snapshot table has the Templates store configured
            SnapshotTemplate snapshotTemplate = GetSnapshotTemplate(configConnectionItem, snapshotDataSet.SnapshotTemplateUID);
            SnapshotStorage snapshotStorage = GetSnapshotStorage(configConnectionItem, snapshotTemplate.SnapshotStorageUID);
            UnSecuredCredential snapshotCredential = GetSnapshotCredential(configConnectionItem, snapshotStorage.SnapshotCredentialUID);

            bool impersonateForStorage = snapshotStorage.CredentialType == (int)SQLAuthenticationType.Windows;

            try
            {
                StringBuilder tableStatement = new StringBuilder();
                tableStatement.AppendLine("SELECT *");
                tableStatement.AppendLine("FROM sys.indexes");
                // Index name and table name are sent as parameters; OBJECT_ID resolves the table
                // name on the server.
                tableStatement.AppendLine("WHERE name = @IndexName AND object_id = OBJECT_ID(@TableName)");

                if (impersonateForStorage)
                {
                    Impersonator.ImpersonateValidUser(snapshotCredential.UserName, snapshotCredential.Password);
                }

                string storeConnectionString = DBManager.CreateSqlConnectionString(snapshotStorage.SQLServerName,
                                                                            snapshotStorage.SQLDatabaseName,
                                                                            impersonateForStorage,
                                                                            snapshotCredential.UserName,
                                                                            snapshotCredential.Password);

                using (SqlConnection storeConnection = new SqlConnection(storeConnectionString))
                {
                    storeConnection.Open();

                    using (SqlCommand storeCommand = storeConnection.CreateCommand())
                    {
                        storeCommand.CommandText = tableStatement.ToString();
                        storeCommand.CommandType = CommandType.Text;
                        storeCommand.Parameters.AddWithValue("@IndexName", string.Format("IX_{0}", snapshotIndex.Name.Replace(" ", "_")));
                        storeCommand.Parameters.AddWithValue("@TableName", snapshotDataSet.TargetTableName);

                        using (SqlDataReader reader = storeCommand.ExecuteReader())
                        {
                            // True as soon as sys.indexes returns a row; no row means either the
                            // index or the table is absent.
                            found = reader.Read();
                        }
                    }

                    storeConnection.Close();
                }
            }
            finally
            {
                if (impersonateForStorage)
                {
                    Impersonator.UndoImpersonation();
                }
            }

            return found;
        }

        /// <summary>
        /// Creates an Index on a Snapshot Template
        /// </summary>
        /// <param name="configConnectionItem"></param>
        /// <param name="snapshotIndexUID"></param>
        public static void CreateSnapshotTableIndex(ConfigConnectionItem configConnectionItem, Guid snapshotIndexUID)
        {
            // Returns null for an unknown UID and Enabled is read at once, so the index must
            // exist. A disabled index makes the method return with nothing created.
            SnapshotIndex snapshotIndex = GetSnapshotIndex(configConnectionItem, snapshotIndexUID);
            if (!snapshotIndex.Enabled)
            {
                return;
            }

            // The field list comes from this index alone, lower-cased, trimmed and without
            // duplicates.
            List<string> fieldNames = IndexedFieldNames(new List<SnapshotIndex> { snapshotIndex });

            SnapshotDataSet snapshotDataSet = GetSnapshotDataSet(configConnectionItem, snapshotIndex.SnapshotDataSetUID);

            // We need to make sure the snapshot table has the Templates store configured
            SnapshotTemplate snapshotTemplate = GetSnapshotTemplate(configConnectionItem, snapshotDataSet.SnapshotTemplateUID);
            SnapshotStorage snapshotStorage = GetSnapshotStorage(configConnectionItem, snapshotTemplate.SnapshotStorageUID);
            UnSecuredCredential snapshotCredential = GetSnapshotCredential(configConnectionItem, snapshotStorage.SnapshotCredentialUID);

            bool impersonateForStorage = snapshotStorage.CredentialType == (int)SQLAuthenticationType.Windows;

            try
            {
                StringBuilder indexStatement = new StringBuilder();
                // Index names get an IX_ prefix with spaces turned into underscores, matching the
                // name that CheckIfSnapshotTableIndexExists and DeleteSnapshotTableIndex look for.
                if (snapshotIndex.IsUnique)
                {
                    indexStatement.AppendLine(string.Format("CREATE UNIQUE NONCLUSTERED INDEX [IX_{0}] ON dbo.[{1}]",
                        snapshotIndex.Name.Replace(" ", "_"), snapshotDataSet.TargetTableName));
                }
                else
                {
                    indexStatement.AppendLine(string.Format("CREATE NONCLUSTERED INDEX [IX_{0}] ON dbo.[{1}]",
                        snapshotIndex.Name.Replace(" ", "_"), snapshotDataSet.TargetTableName));
                }
                // SnapshotInstanceUID leads every index, so a unique index enforces uniqueness
                // only within one instance's rows and the same values may recur across instances.
                // Example: unique 'By Code' on 'Code' for table T gives CREATE UNIQUE NONCLUSTERED
                // INDEX [IX_By_Code] ON dbo.[T] ([SnapshotInstanceUID], [code]) plus the options
                // below.
                indexStatement.AppendLine("    ([SnapshotInstanceUID],");
                int i = 0;
                int upperbound = fieldNames.Count;
                while (i < upperbound)
                {
                    // Every field but the last ends with a comma; the closing parenthesis is added
                    // on the options line.
                    if (i + 1 < upperbound)
                    {
                        indexStatement.AppendLine(string.Format("    [{0}],", fieldNames[i]));
                    }
                    else
                    {
                        indexStatement.AppendLine(string.Format("    [{0}]", fieldNames[i]));
                    }
                    i++;
                }
                indexStatement.AppendLine("    ) WITH(STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON[PRIMARY]");

                if (impersonateForStorage)
                {
                    Impersonator.ImpersonateValidUser(snapshotCredential.UserName, snapshotCredential.Password);
                }

                string storeConnectionString = DBManager.CreateSqlConnectionString(snapshotStorage.SQLServerName,
                                                                            snapshotStorage.SQLDatabaseName,
                                                                            impersonateForStorage,
                                                                            snapshotCredential.UserName,
                                                                            snapshotCredential.Password);

                using (SqlConnection storeConnection = new SqlConnection(storeConnectionString))
                {
                    storeConnection.Open();

                    using (SqlCommand storeCommand = storeConnection.CreateCommand())
                    {
                        storeCommand.CommandText = indexStatement.ToString();
                        storeCommand.CommandType = CommandType.Text;
                        storeCommand.ExecuteNonQuery();
                    }

                    storeConnection.Close();
                }
            }
            finally
            {
                if (impersonateForStorage)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// Drops the storage index named IX_ plus the index Name with spaces turned into
        /// underscores. It checks neither Enabled nor existence, and dropping a missing index
        /// raises a SQL error through ExecuteNonQuery.
        /// </summary>
        public static void DeleteSnapshotTableIndex(ConfigConnectionItem connectionItem, Guid snapshotIndexUID)
        {
            SnapshotIndex snapshotIndex = GetSnapshotIndex(connectionItem, snapshotIndexUID);

            List<string> fieldNames = IndexedFieldNames(new List<SnapshotIndex> { snapshotIndex });

            SnapshotDataSet snapshotDataSet = GetSnapshotDataSet(connectionItem, snapshotIndex.SnapshotDataSetUID);

            // We need to make sure the snapshot table has the Templates store configured
            SnapshotTemplate snapshotTemplate = GetSnapshotTemplate(connectionItem, snapshotDataSet.SnapshotTemplateUID);
            SnapshotStorage snapshotStorage = GetSnapshotStorage(connectionItem, snapshotTemplate.SnapshotStorageUID);
            UnSecuredCredential snapshotCredential = GetSnapshotCredential(connectionItem, snapshotStorage.SnapshotCredentialUID);

            bool impersonateForStorage = snapshotStorage.CredentialType == (int)SQLAuthenticationType.Windows;

            try
            {
                StringBuilder indexStatement = new StringBuilder();
                // The table name comes from the data set the index belongs to, so the index row
                // and its data set must both still exist when this runs.
                indexStatement.AppendLine(string.Format("DROP INDEX [IX_{0}] ON dbo.[{1}]",
                    snapshotIndex.Name.Replace(" ", "_"), snapshotDataSet.TargetTableName));

                if (impersonateForStorage)
                {
                    Impersonator.ImpersonateValidUser(snapshotCredential.UserName, snapshotCredential.Password);
                }

                string storeConnectionString = DBManager.CreateSqlConnectionString(snapshotStorage.SQLServerName,
                                                                            snapshotStorage.SQLDatabaseName,
                                                                            impersonateForStorage,
                                                                            snapshotCredential.UserName,
                                                                            snapshotCredential.Password);

                using (SqlConnection storeConnection = new SqlConnection(storeConnectionString))
                {
                    storeConnection.Open();

                    using (SqlCommand storeCommand = storeConnection.CreateCommand())
                    {
                        storeCommand.CommandText = indexStatement.ToString();
                        storeCommand.CommandType = CommandType.Text;
                        storeCommand.ExecuteNonQuery();
                    }

                    storeConnection.Close();
                }
            }
            finally
            {
                if (impersonateForStorage)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// Processes all scheduled Templates
        /// </summary>
        /// <param name="connectionItem"></param>
        public static void ProcessScheduledSnapshotInstances(ConfigConnectionItem configConnectionItem, SPSite spSite)
        {
            // One processing pass: mark leftovers from an interrupted run as Error, find due
            // instances, check the license, clean up, and then run or refuse each due instance in
            // turn.
            string message = string.Empty;
            // Flag all previously 'In Progress' as 'Error' just in case the Timer Job was started over
            // (must be sure not to allow the Timer Job to process more than once)
            List<SnapshotInstance> snapshotInstances = ListSnapshotInstanceThatAreInProgress(configConnectionItem);
            // Each leftover InProgress instance is reported to ULS only, not to the SnapshotLogs
            // table.
            if (snapshotInstances.Count > 0)
            {
                foreach (SnapshotInstance inProgressInstance in snapshotInstances)
                {
                    message = string.Format("Snapshot Instance '{0}' is still running, reporting as errored.", inProgressInstance.Name);
                    ULSLoggingService.LogMessage("Information", message);

                    // Only the status fields change; rows that the interrupted run already
                    // inserted into storage stay where they are.
                    inProgressInstance.Status = (int)ScheduleInstanceStatus.Error;
                    inProgressInstance.StatusDescription = "This instance was found to have a status of 'In progress' when the Instance Processor started. This indicates the Timer Job was restarted while processing.";
                    inProgressInstance.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                    inProgressInstance.ModifiedDateTime = DateTime.Now;

                    SaveSnapshotInstance(configConnectionItem, inProgressInstance);
                }
            }


            // Reloaded after the marking above, and only Scheduled instances due before now are
            // returned, so the instances just marked Error are not among them.
            snapshotInstances = ListSnapshotInstancesReadyToProcess(configConnectionItem);
            message = string.Format("Found '{0}' Snapshot Instances to process.", snapshotInstances.Count);
            ULSLoggingService.LogMessage("Information", message);

            // When nothing is due, nothing else happens in this pass, not even CleanUp or the
            // license check.
            if (snapshotInstances.Count > 0)
            {
                // First we check that the 'Snapshots' is license correctly, skip any processing if it's trial version and expired!
                LicenseHelper licenseHelper = new LicenseHelper();
                bool allowProcessing = true;
                // Only TrialExpired blocks processing; any other license state lets the instances
                // run.
                if (licenseHelper.GetLicenseState(spSite) == LicenseState.TrialExpired)
                {
                    message = string.Format("Landetor 'Snapshots' License has expired, job not executing");
                    WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, Guid.Empty, LogEntrySeverity.Error, message, string.Empty);
                    allowProcessing = false;
                }
                // CleanUp runs whether or not the license allows processing, and before any
                // instance runs.
                CleanUp(configConnectionItem);
                foreach (SnapshotInstance instance in snapshotInstances)
                {
                    if (allowProcessing)
                    {
                        message = string.Format("Starting snapshot for Instance '{0}'", instance.Name);
                        WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, instance.SnapshotInstanceUID, LogEntrySeverity.Information,
                                            message, string.Empty);

                        // CreateSnapshotForInstance records its own failures inside a try block,
                        // so one failing instance normally does not stop the loop. Instances run
                        // one at a time in due order.
                        CreateSnapshotForInstance(configConnectionItem, instance.SnapshotInstanceUID);
                    }
                    else
                    {
                        message = string.Format("Aborting processing and reporting error status on Instance");
                        WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Instance, instance.SnapshotInstanceUID, LogEntrySeverity.Information,
                                            message, string.Empty);

                        // With processing blocked, each due instance is set to status 3 with
                        // 'License Expired' text. It leaves the Scheduled state and so is not
                        // picked up by later passes.
                        instance.Status = 3;
                        instance.StatusDescription = "License Expired";
                        instance.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                        instance.ModifiedDateTime = DateTime.Now;
                        SaveSnapshotInstance(configConnectionItem, instance);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels any scheduled Snapshot Instances for the specified schedule, because the schedule is disabled
        /// </summary>
        /// <param name="configConnectionItem"></param>
        /// <param name="snapshotScheduleUID"></param>
        public static void CancelScheduledSnapshots(ConfigConnectionItem configConnectionItem, Guid snapshotScheduleUID)
        {
            // Retreive what instances existed for the schedule first so they can be logged against the schedule
            List<SnapshotInstance> snapshotInstances = ListSnapshotInstanceScheduledBySchedule(configConnectionItem, snapshotScheduleUID);

            // The count covers Scheduled instances for the schedule, overdue ones included; the
            // log entry names the schedule by its UID.
            string message = string.Format("Cancelling scheduled {0} Instances as schedule '{1}' has been disabled", snapshotInstances.Count, snapshotScheduleUID);
            WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Schedule, snapshotScheduleUID, LogEntrySeverity.Information,
                                message, string.Empty);

            foreach (SnapshotInstance snapshotInstance in snapshotInstances)
            {
                // We won't log these
                snapshotInstance.Status = (int)ScheduleInstanceStatus.Cancelled;
                snapshotInstance.StatusDescription = "Cancelled as the Schedule has been disabled!";
                snapshotInstance.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotInstance.ModifiedDateTime = DateTime.Now;
                // Each instance is saved separately. Status Cancelled keeps it out of processing
                // and lets DeleteSnapshotInstances purge it once it is old enough.
                SaveSnapshotInstance(configConnectionItem, snapshotInstance);
            }

            List<SnapshotTemplate> snapshotTemplates = ListSnapshotTemplatesForSchedule(configConnectionItem, snapshotScheduleUID);
            foreach (SnapshotTemplate snapshotTemplate in snapshotTemplates)
            {
                // Clearing NextInstanceScheduleDateTime makes the next scheduling pass restart
                // each template's series from the schedule's NextRunDateTime instead of continuing
                // after the cancelled instances.
                snapshotTemplate.NextInstanceScheduleDateTime = null;
                SaveSnapshotTemplate(configConnectionItem, snapshotTemplate);
            }
        }

        /// <summary>
        /// Schedules new Snapshot Instances for each Template if the Schedule based on which the Templates are scheduled to run
        /// has a NextRunDateTime which indicates it is the right time to schedule new Instance snapshots
        /// </summary>
        /// <param name="configConnectionItem"></param>
        /// <param name="snapshotScheduleUID">[Optional - if blank then all schedules will be actioned] the specific Schedule to action, specify an ID if called after update to the Schedule</param>
        public static void ScheduleNewSnapshotInstancesToProcess(ConfigConnectionItem configConnectionItem, Guid? snapshotScheduleUID)
        {
            string message;
            List<SnapshotSchedule> snapshotSchedules = null;
            List<SnapshotTemplate> snapshotTemplates = null;

            // First find the required schedule(s)
            if (snapshotScheduleUID.HasValue)
            {
                // A given UID limits the pass to that schedule. GetSnapshotSchedule returns null
                // for an unknown UID, and the loop below reads from each entry, so that schedule
                // must exist.
                snapshotSchedules = new List<SnapshotSchedule>(); 
                snapshotSchedules.Add(GetSnapshotSchedule(configConnectionItem, snapshotScheduleUID.Value));
            }
            else
            {
                snapshotSchedules = ListSnapshotSchedule(configConnectionItem);
            }


            bool allowRunning = false;
            DateTime nextRunDateTime;

            // Loop through the schedules overall ScheduledDateTime indicating we need to start scheduling the next Snapshot Instances for the Schedule's Template or not

            foreach (SnapshotSchedule snapshotSchedule in snapshotSchedules)
            {
                allowRunning = snapshotSchedule.Enabled; // We store this to allow adding a log entry prior to actually disabling if applicable
                // The NextRunDateTime from before the advance below is kept here; it seeds
                // templates that have no NextInstanceScheduleDateTime yet.
                nextRunDateTime = snapshotSchedule.NextRunDateTime;

                // Check if this is an immediately run schedule, if it is then we cannot increment it
                if (snapshotSchedule.FrequencyUnit == (int)ScheduleFrequencyUnit.RunOnce)
                {
                    // A RunOnce schedule disables itself in this pass while allowRunning still
                    // holds its earlier state, so its templates are still scheduled once now.
                    snapshotSchedule.Enabled = false;
                }
                else
                {
                    // Example: Days with FrequencyValue 1 moves NextRunDateTime one day on. The
                    // saved schedule then shows the next slot even if no template gets an
                    // instance.
                    snapshotSchedule.NextRunDateTime = IncrementToNextDateTime(snapshotSchedule.NextRunDateTime, (ScheduleFrequencyUnit)snapshotSchedule.FrequencyUnit, snapshotSchedule.FrequencyValue);
                }
                snapshotSchedule.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                snapshotSchedule.ModifiedDateTime = DateTime.Now;
                // Saved before any template is handled, so the advance is kept even if scheduling
                // a template fails afterwards.
                SaveSnapshotSchedule(configConnectionItem, snapshotSchedule);

                // Declared per schedule and set afresh for each template below.
                int instancesToAdd = 0;

                // Now we have to action each Template attached to the Schedule
                snapshotTemplates = ListSnapshotTemplatesForSchedule(configConnectionItem, snapshotSchedule.SnapshotScheduleUID);

                foreach (SnapshotTemplate snapshotTemplate in snapshotTemplates)
                {
                    // A schedule that was disabled before this pass writes one skip entry per
                    // template and creates nothing.
                    if (!allowRunning)
                    {
                        message = string.Format("Skipping the scheduling of Snapshot template '{0}' because it's Schedule has been disabled.", snapshotTemplate.Name);
                        WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Schedule, snapshotSchedule.SnapshotScheduleUID, LogEntrySeverity.Information,
                                            message, string.Empty);
                        continue;
                    }

                    // Only action the Template if it's enabled
                    if (!snapshotTemplate.Enabled)
                    {
                        message = string.Format("Skipping the scheduling of Snapshot template '{0}' because it is disabled.", snapshotTemplate.Name);
                        WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Template, snapshotTemplate.SnapshotTemplateUID, LogEntrySeverity.Information,
                                            message, string.Empty);
                        continue;
                    }

                    // First check if we need to create multiple instances because it's forward scheduling instances, yet no instances have been scheduled to run
                    if (snapshotSchedule.FrequencyUnit == (int)ScheduleFrequencyUnit.RunOnce)
                    {
                        // A RunOnce schedule always adds exactly one instance per enabled
                        // template, without counting future instances.
                        instancesToAdd = 1;
                    }
                    else
                    {
                        List<SnapshotInstance> existingFutureSnapshotInstancesToRun = ListSnapshotInstanceScheduledToRunInTheFutureForTemplate(configConnectionItem, snapshotTemplate.SnapshotTemplateUID);

                        // we need to take care to ensure we don't delete instances right now, we just need to wait until they are processed
                        instancesToAdd = snapshotTemplate.InstancesToScheduleIntoTheFuture - existingFutureSnapshotInstancesToRun.Count;

                        if (instancesToAdd <= 0)
                        {
                            message = string.Format("Skipping the scheduling of Snapshot template '{0}' because it already has '{1}' instances scheduled into the future.",
                                snapshotTemplate.Name, snapshotTemplate.InstancesToScheduleIntoTheFuture);
                            WriteSnapshotLog(configConnectionItem, SnapshotEntityType.Template, snapshotTemplate.SnapshotTemplateUID, LogEntrySeverity.Information,
                                                message, string.Empty);
                            continue;
                        }
                    }

                    // Only schedule the required number of new Instances to run
                    for (int runner = 0; runner < instancesToAdd; runner++)
                    {
                        SnapshotInstance snapshotInstance = new SnapshotInstance();

                        // A template with no stored next time starts from the schedule's
                        // pre-advance time. After that it continues from its own
                        // NextInstanceScheduleDateTime, independent of the schedule's.
                        if (snapshotTemplate.NextInstanceScheduleDateTime == null)
                        {
                            snapshotInstance.ScheduledDateTime = nextRunDateTime;
                            snapshotTemplate.NextInstanceScheduleDateTime = nextRunDateTime;
                        }
                        else
                        {
                            snapshotInstance.ScheduledDateTime = (DateTime)snapshotTemplate.NextInstanceScheduleDateTime;
                        }

                        // Worked case: daily schedule, value 1, NextRunDateTime at 02:00 on day D,
                        // empty template next time, 3 to add. Instances go to 02:00 on D, D+1 and
                        // D+2, and the template's next time becomes 02:00 on D+3. For RunOnce the
                        // value comes back unchanged.
                        snapshotTemplate.NextInstanceScheduleDateTime = IncrementToNextDateTime((DateTime)snapshotTemplate.NextInstanceScheduleDateTime, (ScheduleFrequencyUnit)snapshotSchedule.FrequencyUnit, snapshotSchedule.FrequencyValue);

                        snapshotInstance.CreatedByUserName = Thread.CurrentPrincipal.Identity.Name;
                        snapshotInstance.CreatedDateTime = DateTime.Now;
                        snapshotInstance.ModifiedByUserName = Thread.CurrentPrincipal.Identity.Name;
                        snapshotInstance.ModifiedDateTime = DateTime.Now;
                        // The name is the template name, ' : ', and the scheduled time in
                        // yyyy-MM-dd HHmm form, so a 02:00 slot ends in '0200'.
                        snapshotInstance.Name = string.Format("{0} : {1}", snapshotTemplate.Name, snapshotInstance.ScheduledDateTime.ToString("yyyy-MM-dd HHmm"));
                        snapshotInstance.OperationPercentageComplete = 0;
                        snapshotInstance.ProcessingFinishedDateTime = null;
                        snapshotInstance.ProcessingStartDateTime = null;
                        snapshotInstance.SnapshotTemplateUID = snapshotTemplate.SnapshotTemplateUID;
                        snapshotInstance.Status = (int)ScheduleInstanceStatus.Scheduled;
                        snapshotInstance.StatusDescription = "Scheduled for execution";
                        // SnapshotInstanceUID is not set here, so SaveSnapshotInstance takes its
                        // insert path when the new object's UID is Guid.Empty and assigns one.
                        SaveSnapshotInstance(configConnectionItem, snapshotInstance);
                        
                        // Update the NextInstanceScheduleDateTime at the Template level
                        SaveSnapshotTemplate(configConnectionItem, snapshotTemplate);
                    }
                }
            }
        }




        #endregion

        /// <summary>
        /// Advances a time by one schedule step. RunOnce returns the input unchanged, and an
        /// unhandled unit throws ApplicationException with the unit's text from ConvertEnum.
        /// </summary>
        private static DateTime IncrementToNextDateTime(DateTime fromDateTime, ScheduleFrequencyUnit scheduleFrequencyUnit, int frequencyValue)
        {
            switch (scheduleFrequencyUnit)
            {
                case ScheduleFrequencyUnit.RunOnce:
                    return fromDateTime;
                case ScheduleFrequencyUnit.Hours:
                    // Hours and days are added as exact time spans, so the time of day carries
                    // over into each step.
                    return fromDateTime.AddHours(frequencyValue);
                case ScheduleFrequencyUnit.Days:
                    return fromDateTime.AddDays(frequencyValue);
                case ScheduleFrequencyUnit.Weeks:
                    // Weeks are counted as 7 days each, so a value of 2 adds 14 days.
                    return fromDateTime.AddDays(frequencyValue * 7);
                case ScheduleFrequencyUnit.Months:
                    // AddMonths keeps the day of month where it can and otherwise uses the last
                    // day of the shorter month. A series starting on day 31 moves to day 30 in a
                    // 30-day month and stays on day 30 afterwards, since each step starts from the
                    // previous result.
                    return fromDateTime.AddMonths(frequencyValue);
                case ScheduleFrequencyUnit.Years:
                    // AddYears follows the same rule for a day that does not exist in the target
                    // year.
                    return fromDateTime.AddYears(frequencyValue);
                default :
                    throw new ApplicationException(string.Format("Scheduled Frequency Unit '{0}' is not handled", ConvertEnum.ConvertScheduleFrequencyUnitToString(scheduleFrequencyUnit)));
            }
        }

        #endregion // Private Methods
    }
}
