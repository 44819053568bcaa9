/*
 * Defines the enums whose numeric values are stored in the databases, plus their display names.
 * DBManager enumerates SnapshotEntityType, LogEntrySeverity and ScheduleInstanceStatus to seed
 * lookup tables, so their numbers become row keys and must not change once a database exists.
 * ConvertEnum turns values into page text, mostly the member name, with a few values given spaced
 * or product wording.
 */
namespace Landetor.PS.Snapshots
{
    #region Enums

    /// <summary>The configuration entities a log entry is about (seed rows of table SnapshotEntity).</summary>
    public enum SnapshotEntityType
    {
        /// <summary>
        /// These numbers are SnapshotEntity keys, and they start at 1 rather than 0.
        /// </summary>
        Credential = 1,
        DataSource = 2,
        Storage = 3,
        Schedule = 4,
        Template = 5,
        DataSet = 6,
        Index = 7,
        Instance = 8,
        Log = 9
    }

    /// <summary>Severity of a log entry (seed rows of table SnapshotLogSeverity).</summary>
    public enum LogEntrySeverity
    {
        Error = 1,
        Warning = 2,
        Information = 3,
        Verbose = 4
    }

    public enum ScheduleFrequencyUnit
    {
        /// <summary>
        /// RunOnce is 0 and is the only frequency unit with its own display text, "Run Once".
        /// </summary>
        RunOnce = 0,
        Hours = 1,
        Days = 2,
        Weeks = 3,
        Months = 4,
        Years = 5
    }

    /// <summary>Status of a snapshot instance (seed rows of table SnapshotInstanceStatus).</summary>
    public enum ScheduleInstanceStatus
    {
        /// <summary>
        /// A member added here becomes a seed row only in configuration databases created
        /// afterwards, because existing ones are not reseeded.
        /// </summary>
        Scheduled = 0,
        InProgress = 1,
        Completed = 2,
        Error = 3,
        Deleted = 4,
        Cancelled = 5,
        Deleting = 6
    }

    public enum SQLAuthenticationType
    {
        SQL = 0,
        Windows = 1
    }

    public enum DataSourceAuthenticationType
    {
        SQL = 0,
        Windows = 1
    }

    public enum DataSourceType
    {
        SQL = 0,
        OleDB = 1
    }

    public enum InstanceDeletionType
    {
        None = 0,
        Any = 1
    }

    public enum SnapshotIndexType
    {
        SourcePrimaryKey = 0,
        Target = 1
    }

    /// <summary>
    /// Each member name is the key looked up as a localized string, for example
    /// License_WrongLicense in LicenseHelper.
    /// </summary>
    internal enum ResourceElement
    {
        License_GenerateRequestError,
        License_InstallError,
        License_InvalidLicense,
        License_WrongLicense,
        Message_PropertyMissing,
        Message_SelectLicense,
        Message_LicenseInstalled,
        Message_TrialExtended,
        Message_LicenseInvalidOrError
    }

    #endregion

    /// <summary>
    /// Display names of the enums.
    /// </summary>
    public static class ConvertEnum
    {
        public static string ConvertDataSourceTypeToString(DataSourceType venmDataSourceType)
        {
            // Any value other than OleDB, including an undefined number, shows as "SQL Server".
            return venmDataSourceType == DataSourceType.OleDB ? "OLE DB" : "SQL Server";
        }

        public static string ConvertDataSourceAuthenticationTypeToString(DataSourceAuthenticationType venmAuthenticationType)
        {
            // Any value other than Windows shows as "SQL".
            return venmAuthenticationType == DataSourceAuthenticationType.Windows ? "Windows" : "SQL";
        }

        public static string ConvertScheduleFrequencyUnitToString(ScheduleFrequencyUnit venmFrequencyUnit)
        {
            return venmFrequencyUnit == ScheduleFrequencyUnit.RunOnce ? "Run Once" : venmFrequencyUnit.ToString();
        }

        public static string ConvertScheduleInstanceStatusToString(ScheduleInstanceStatus venmInstanceStatus)
        {
            // Only InProgress gets a space. Every other status, including Deleting, shows its
            // member name, and this text is also the Name seeded for each status row.
            return venmInstanceStatus == ScheduleInstanceStatus.InProgress ? "In Progress" : venmInstanceStatus.ToString();
        }

        public static string ConvertInstanceDeletionTypeToString(InstanceDeletionType venmDeletionType)
        {
            // Any value other than Any shows as "None".
            return venmDeletionType == InstanceDeletionType.Any ? "Any" : "None";
        }
    }
}
