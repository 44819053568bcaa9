/*
 * Builds SqlClient connection strings and creates the product's databases when they are missing.
 * CreateOrAttachToDatabase first asks master whether the database exists and leaves an existing
 * one untouched. A missing storage database gets a bare CREATE DATABASE. A missing configuration
 * database is created by the LINQ to SQL context, seeded by CreateConfigurationRows and saved with
 * a single SubmitChanges. With Windows integrated security the thread impersonates the given
 * account for the whole call, and the impersonation is undone in finally.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace Landetor.PS.Snapshots
{
    /// <summary>
    /// Connection strings, and the creation of the configuration and storage databases on SQL Server.
    /// </summary>
    public static class DBManager
    {
        public static string CreateSqlConnectionString(string sqlServerName, string sqlDatabaseName, bool windowsIntegratedSecurity, string userName, string password)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = sqlServerName;
            builder.InitialCatalog = sqlDatabaseName;
            builder.IntegratedSecurity = windowsIntegratedSecurity;
            // With integrated security the user name and password are left out of the string, and
            // the connection uses the thread's Windows identity instead. This is why
            // CreateOrAttachToDatabase impersonates before it connects.
            if (!windowsIntegratedSecurity)
            {
                builder.UserID = userName;
                builder.Password = password;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Creates the database when it does not exist; a new configuration database gets its tables (from the LINQ to SQL mapping) and its rows.
        /// </summary>
        public static void CreateOrAttachToDatabase(bool isConfigurationDatabase, string sqlServerName, string sqlDatabaseName, bool windowsIntegratedSecurity, string userName, string password)
        {
            try
            {
                if (windowsIntegratedSecurity)
                {
                    // With Windows security the credentials are used only for LogonUser, so
                    // impersonation has to start before any connection is opened.
                    Impersonator.ImpersonateValidUser(userName, password);
                }

                // The connection goes to master because the target database may not exist yet.
                using (SqlConnection connection = new SqlConnection(CreateSqlConnectionString(sqlServerName, "master", windowsIntegratedSecurity, userName, password)))
                {
                    connection.Open();
                    SqlCommand command = new SqlCommand("SELECT DB_ID(@DatabaseName)", connection);
                    command.Parameters.AddWithValue("@DatabaseName", sqlDatabaseName);
                    // DB_ID gives NULL when no database has the name, and ExecuteScalar returns
                    // that as DBNull.Value. Any id means the database exists, so it is returned
                    // unchanged and an existing configuration database is never reseeded.
                    if (command.ExecuteScalar() != DBNull.Value)
                    {
                        return;
                    }

                    if (!isConfigurationDatabase)
                    {
                        // A database name cannot be passed as a parameter, so it is bracket-quoted
                        // with each ] doubled. For example, a]b becomes [a]]b].
                        new SqlCommand(string.Format("CREATE DATABASE [{0}]", sqlDatabaseName.Replace("]", "]]")), connection).ExecuteNonQuery();
                        return;
                    }
                }

                // Only a new configuration database reaches this point. CreateDatabase creates the
                // database and every mapped table, and the seed rows are then inserted and
                // submitted together.
                using (SnapshotDBDataContext context = new SnapshotDBDataContext(CreateSqlConnectionString(sqlServerName, sqlDatabaseName, windowsIntegratedSecurity, userName, password)))
                {
                    context.CreateDatabase();
                    CreateConfigurationRows(context);
                    context.SubmitChanges();
                }
            }
            finally
            {
                // This runs even when creation throws, so the thread does not keep the
                // impersonated identity.
                if (windowsIntegratedSecurity)
                {
                    Impersonator.UndoImpersonation();
                }
            }
        }

        /// <summary>
        /// The rows the code relies on: the one configuration setting (UID Guid.Empty), the lookup rows, and a message per foreign key.
        /// </summary>
        private static void CreateConfigurationRows(SnapshotDBDataContext context)
        {
            // The one settings row is keyed by Guid.Empty, so it can be found without knowing any
            // generated id.
            context.SnapshotConfigurationSettings.InsertOnSubmit(new SnapshotConfigurationSetting { SnapshotConfigurationSettingUID = Guid.Empty, ConfigurationDBVersion = 1, DaysToKeepLogEntries = 30 });
            // Each lookup row's integer key equals its enum value, so stored numbers cast straight
            // back to the enums. The instance page relies on this when it casts Status and
            // Severity.
            foreach (SnapshotEntityType entityType in Enum.GetValues(typeof(SnapshotEntityType)))
            {
                context.SnapshotEntities.InsertOnSubmit(new SnapshotEntity { SnapshotEntity1 = (int)entityType, Name = entityType.ToString() });
            }
            foreach (LogEntrySeverity severity in Enum.GetValues(typeof(LogEntrySeverity)))
            {
                context.SnapshotLogSeverities.InsertOnSubmit(new SnapshotLogSeverity { SnapshotLogSeverity1 = (int)severity, Name = severity.ToString() });
            }
            foreach (ScheduleInstanceStatus status in Enum.GetValues(typeof(ScheduleInstanceStatus)))
            {
                context.SnapshotInstanceStatus.InsertOnSubmit(new SnapshotInstanceStatus { SnapshotInstanceStatus1 = (int)status, Name = ConvertEnum.ConvertScheduleInstanceStatusToString(status) });
            }
            // One message row is added per foreign-key association, keyed by the association's
            // mapped name. "Snapshot" is stripped from the type names, so a key on
            // SnapshotInstance that refers to SnapshotTemplate gives "The Template is still used
            // by at least one Instance."
            foreach (var association in context.Mapping.GetTables().SelectMany(t => t.RowType.Associations).Where(a => a.IsForeignKey))
            {
                context.SnapshotErrorMessages.InsertOnSubmit(new SnapshotErrorMessage
                {
                    SnapshotErrorMessageUID = Guid.NewGuid(),
                    SQLConstraintName = association.ThisMember.MappedName,
                    UserFriendlyErrorMessage = string.Format("The {0} is still used by at least one {1}.", association.OtherType.Name.Replace("Snapshot", string.Empty), association.ThisMember.DeclaringType.Name.Replace("Snapshot", string.Empty))
                });
            }
        }
    }
}
