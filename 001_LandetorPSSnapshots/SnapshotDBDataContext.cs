#pragma warning disable 1591

namespace Landetor.PS.Snapshots
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;

	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="LanteTix_SnapshotConfig")]
	public class SnapshotDBDataContext : System.Data.Linq.DataContext
	{
		
		/// <summary>
		/// Static and shared by the constructors that take no mapping argument, so the attribute
		/// model is read once and reused by every context they create.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
		/// <summary>
		/// The string may be a connection string or a database file path, both of which DataContext
		/// accepts.
		/// </summary>
		public SnapshotDBDataContext(string connection) : 
				base(connection, mappingSource)
		{
		}
		
		/// <summary>
		/// Wraps a connection the caller has already created.
		/// </summary>
		public SnapshotDBDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
		}
		
		/// <summary>
		/// These overloads let a caller supply another mapping source, such as an XML mapping, in
		/// place of the attributes; the parameter hides the static field of the same name.
		/// </summary>
		public SnapshotDBDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public SnapshotDBDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		/// <summary>
		/// Each property below calls GetTable for its entity type; the returned table can be
		/// queried and accepts InsertOnSubmit and DeleteOnSubmit for that type.
		/// </summary>
		public System.Data.Linq.Table<SnapshotConfigurationSetting> SnapshotConfigurationSettings
		{
			get
			{
				return this.GetTable<SnapshotConfigurationSetting>();
			}
		}
		
		public System.Data.Linq.Table<SnapshotTemplate> SnapshotTemplates
		{
			get
			{
				return this.GetTable<SnapshotTemplate>();
			}
		}
		
		public System.Data.Linq.Table<SnapshotCredential> SnapshotCredentials
		{
			get
			{
				return this.GetTable<SnapshotCredential>();
			}
		}
		
		public System.Data.Linq.Table<SnapshotDataSet> SnapshotDataSets
		{
			get
			{
				return this.GetTable<SnapshotDataSet>();
			}
		}
		
		public System.Data.Linq.Table<SnapshotDataSource> SnapshotDataSources
		{
			get
			{
				return this.GetTable<SnapshotDataSource>();
			}
		}
		
		public System.Data.Linq.Table<SnapshotEntity> SnapshotEntities
		{
			get
			{
				return this.GetTable<SnapshotEntity>();
			}
		}
		
		public System.Data.Linq.Table<SnapshotErrorMessage> SnapshotErrorMessages
		{
			get
			{
				return this.GetTable<SnapshotErrorMessage>();
			}
		}
		
		public System.Data.Linq.Table<SnapshotIndex> SnapshotIndexes
		{
			get
			{
				return this.GetTable<SnapshotIndex>();
			}
		}
		
		public System.Data.Linq.Table<SnapshotInstance> SnapshotInstances
		{
			get
			{
				return this.GetTable<SnapshotInstance>();
			}
		}
		
		public System.Data.Linq.Table<SnapshotInstanceStatus> SnapshotInstanceStatus
		{
			get
			{
				return this.GetTable<SnapshotInstanceStatus>();
			}
		}
		
		public System.Data.Linq.Table<SnapshotLog> SnapshotLogs
		{
			get
			{
				return this.GetTable<SnapshotLog>();
			}
		}
		
		public System.Data.Linq.Table<SnapshotLogSeverity> SnapshotLogSeverities
		{
			get
			{
				return this.GetTable<SnapshotLogSeverity>();
			}
		}
		
		public System.Data.Linq.Table<SnapshotPreparedDataSet> SnapshotPreparedDataSets
		{
			get
			{
				return this.GetTable<SnapshotPreparedDataSet>();
			}
		}
		
		public System.Data.Linq.Table<SnapshotPreparedIndex> SnapshotPreparedIndexes
		{
			get
			{
				return this.GetTable<SnapshotPreparedIndex>();
			}
		}
		
		public System.Data.Linq.Table<SnapshotSchedule> SnapshotSchedules
		{
			get
			{
				return this.GetTable<SnapshotSchedule>();
			}
		}
		
		public System.Data.Linq.Table<SnapshotStorage> SnapshotStorages
		{
			get
			{
				return this.GetTable<SnapshotStorage>();
			}
		}
	}
}
#pragma warning restore 1591
