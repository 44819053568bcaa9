#pragma warning disable 1591

namespace Landetor.PS.Snapshots
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SnapshotTemplate")]
	public class SnapshotTemplate : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _SnapshotTemplateUID;
		
		private string _Name;
		
		private string _Description;
		
		private bool _Enabled;
		
		private System.Guid _SnapshotScheduleUID;
		
		private System.Guid _SnapshotStorageUID;
		
		private System.Nullable<System.DateTime> _LastExecutedDateTime;
		
		private System.Nullable<System.DateTime> _NextInstanceScheduleDateTime;
		
		private int _ExecutionStatus;
		
		private int _NumberOfSnapshotsToKeep;
		
		private bool _RemoveOldSnapshotsBeforeProcessing;
		
		private int _InstancesToScheduleIntoTheFuture;
		
		private bool _AllowReRunAndOverWriteLastSnapshot;
		
		private bool _AllowPartialUpdates;
		
		private bool _AllowRenamingInstance;
		
		private bool _AllowReschedulingInstance;
		
		private int _InstanceDeletionType;
		
		private string _CreatedByUserName;
		
		private System.DateTime _CreatedDateTime;
		
		private string _ModifiedByUserName;
		
		private System.DateTime _ModifiedDateTime;
		
		private EntitySet<SnapshotDataSet> _SnapshotDataSets;
		
		private EntitySet<SnapshotInstance> _SnapshotInstances;
		
		private EntityRef<SnapshotSchedule> _SnapshotSchedule;
		
		private EntityRef<SnapshotStorage> _SnapshotStorage;

		public SnapshotTemplate()
		{
			this._SnapshotDataSets = new EntitySet<SnapshotDataSet>(new Action<SnapshotDataSet>(this.attach_SnapshotDataSets), new Action<SnapshotDataSet>(this.detach_SnapshotDataSets));
			this._SnapshotInstances = new EntitySet<SnapshotInstance>(new Action<SnapshotInstance>(this.attach_SnapshotInstances), new Action<SnapshotInstance>(this.detach_SnapshotInstances));
			this._SnapshotSchedule = default(EntityRef<SnapshotSchedule>);
			this._SnapshotStorage = default(EntityRef<SnapshotStorage>);
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotTemplateUID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid SnapshotTemplateUID
		{
			get
			{
				return this._SnapshotTemplateUID;
			}
			set
			{
				if ((this._SnapshotTemplateUID != value))
				{
					this.SendPropertyChanging();
					this._SnapshotTemplateUID = value;
					this.SendPropertyChanged("SnapshotTemplateUID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="VarChar(255) NOT NULL", CanBeNull=false)]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				if ((this._Name != value))
				{
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Description", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string Description
		{
			get
			{
				return this._Description;
			}
			set
			{
				if ((this._Description != value))
				{
					this.SendPropertyChanging();
					this._Description = value;
					this.SendPropertyChanged("Description");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Enabled", DbType="Bit NOT NULL")]
		public bool Enabled
		{
			get
			{
				return this._Enabled;
			}
			set
			{
				if ((this._Enabled != value))
				{
					this.SendPropertyChanging();
					this._Enabled = value;
					this.SendPropertyChanged("Enabled");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotScheduleUID", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid SnapshotScheduleUID
		{
			get
			{
				return this._SnapshotScheduleUID;
			}
			set
			{
				if ((this._SnapshotScheduleUID != value))
				{
					if (this._SnapshotSchedule.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SnapshotScheduleUID = value;
					this.SendPropertyChanged("SnapshotScheduleUID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotStorageUID", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid SnapshotStorageUID
		{
			get
			{
				return this._SnapshotStorageUID;
			}
			set
			{
				if ((this._SnapshotStorageUID != value))
				{
					if (this._SnapshotStorage.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SnapshotStorageUID = value;
					this.SendPropertyChanged("SnapshotStorageUID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastExecutedDateTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> LastExecutedDateTime
		{
			get
			{
				return this._LastExecutedDateTime;
			}
			set
			{
				if ((this._LastExecutedDateTime != value))
				{
					this.SendPropertyChanging();
					this._LastExecutedDateTime = value;
					this.SendPropertyChanged("LastExecutedDateTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NextInstanceScheduleDateTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> NextInstanceScheduleDateTime
		{
			get
			{
				return this._NextInstanceScheduleDateTime;
			}
			set
			{
				if ((this._NextInstanceScheduleDateTime != value))
				{
					this.SendPropertyChanging();
					this._NextInstanceScheduleDateTime = value;
					this.SendPropertyChanged("NextInstanceScheduleDateTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ExecutionStatus", DbType="Int NOT NULL")]
		public int ExecutionStatus
		{
			get
			{
				return this._ExecutionStatus;
			}
			set
			{
				if ((this._ExecutionStatus != value))
				{
					this.SendPropertyChanging();
					this._ExecutionStatus = value;
					this.SendPropertyChanged("ExecutionStatus");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NumberOfSnapshotsToKeep", DbType="Int NOT NULL")]
		public int NumberOfSnapshotsToKeep
		{
			get
			{
				return this._NumberOfSnapshotsToKeep;
			}
			set
			{
				if ((this._NumberOfSnapshotsToKeep != value))
				{
					this.SendPropertyChanging();
					this._NumberOfSnapshotsToKeep = value;
					this.SendPropertyChanged("NumberOfSnapshotsToKeep");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RemoveOldSnapshotsBeforeProcessing", DbType="Bit NOT NULL")]
		public bool RemoveOldSnapshotsBeforeProcessing
		{
			get
			{
				return this._RemoveOldSnapshotsBeforeProcessing;
			}
			set
			{
				if ((this._RemoveOldSnapshotsBeforeProcessing != value))
				{
					this.SendPropertyChanging();
					this._RemoveOldSnapshotsBeforeProcessing = value;
					this.SendPropertyChanged("RemoveOldSnapshotsBeforeProcessing");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InstancesToScheduleIntoTheFuture", DbType="Int NOT NULL")]
		public int InstancesToScheduleIntoTheFuture
		{
			get
			{
				return this._InstancesToScheduleIntoTheFuture;
			}
			set
			{
				if ((this._InstancesToScheduleIntoTheFuture != value))
				{
					this.SendPropertyChanging();
					this._InstancesToScheduleIntoTheFuture = value;
					this.SendPropertyChanged("InstancesToScheduleIntoTheFuture");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AllowReRunAndOverWriteLastSnapshot", DbType="Bit NOT NULL")]
		public bool AllowReRunAndOverWriteLastSnapshot
		{
			get
			{
				return this._AllowReRunAndOverWriteLastSnapshot;
			}
			set
			{
				if ((this._AllowReRunAndOverWriteLastSnapshot != value))
				{
					this.SendPropertyChanging();
					this._AllowReRunAndOverWriteLastSnapshot = value;
					this.SendPropertyChanged("AllowReRunAndOverWriteLastSnapshot");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AllowPartialUpdates", DbType="Bit NOT NULL")]
		public bool AllowPartialUpdates
		{
			get
			{
				return this._AllowPartialUpdates;
			}
			set
			{
				if ((this._AllowPartialUpdates != value))
				{
					this.SendPropertyChanging();
					this._AllowPartialUpdates = value;
					this.SendPropertyChanged("AllowPartialUpdates");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AllowRenamingInstance", DbType="Bit NOT NULL")]
		public bool AllowRenamingInstance
		{
			get
			{
				return this._AllowRenamingInstance;
			}
			set
			{
				if ((this._AllowRenamingInstance != value))
				{
					this.SendPropertyChanging();
					this._AllowRenamingInstance = value;
					this.SendPropertyChanged("AllowRenamingInstance");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AllowReschedulingInstance", DbType="Bit NOT NULL")]
		public bool AllowReschedulingInstance
		{
			get
			{
				return this._AllowReschedulingInstance;
			}
			set
			{
				if ((this._AllowReschedulingInstance != value))
				{
					this.SendPropertyChanging();
					this._AllowReschedulingInstance = value;
					this.SendPropertyChanged("AllowReschedulingInstance");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InstanceDeletionType", DbType="Int NOT NULL")]
		public int InstanceDeletionType
		{
			get
			{
				return this._InstanceDeletionType;
			}
			set
			{
				if ((this._InstanceDeletionType != value))
				{
					this.SendPropertyChanging();
					this._InstanceDeletionType = value;
					this.SendPropertyChanged("InstanceDeletionType");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreatedByUserName", DbType="VarChar(255) NOT NULL", CanBeNull=false)]
		public string CreatedByUserName
		{
			get
			{
				return this._CreatedByUserName;
			}
			set
			{
				if ((this._CreatedByUserName != value))
				{
					this.SendPropertyChanging();
					this._CreatedByUserName = value;
					this.SendPropertyChanged("CreatedByUserName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreatedDateTime", DbType="DateTime NOT NULL")]
		public System.DateTime CreatedDateTime
		{
			get
			{
				return this._CreatedDateTime;
			}
			set
			{
				if ((this._CreatedDateTime != value))
				{
					this.SendPropertyChanging();
					this._CreatedDateTime = value;
					this.SendPropertyChanged("CreatedDateTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ModifiedByUserName", DbType="VarChar(255) NOT NULL", CanBeNull=false)]
		public string ModifiedByUserName
		{
			get
			{
				return this._ModifiedByUserName;
			}
			set
			{
				if ((this._ModifiedByUserName != value))
				{
					this.SendPropertyChanging();
					this._ModifiedByUserName = value;
					this.SendPropertyChanged("ModifiedByUserName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ModifiedDateTime", DbType="DateTime NOT NULL")]
		public System.DateTime ModifiedDateTime
		{
			get
			{
				return this._ModifiedDateTime;
			}
			set
			{
				if ((this._ModifiedDateTime != value))
				{
					this.SendPropertyChanging();
					this._ModifiedDateTime = value;
					this.SendPropertyChanged("ModifiedDateTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotTemplate_SnapshotDataSet", Storage="_SnapshotDataSets", ThisKey="SnapshotTemplateUID", OtherKey="SnapshotTemplateUID")]
		public EntitySet<SnapshotDataSet> SnapshotDataSets
		{
			get
			{
				return this._SnapshotDataSets;
			}
			set
			{
				this._SnapshotDataSets.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotTemplate_SnapshotInstance", Storage="_SnapshotInstances", ThisKey="SnapshotTemplateUID", OtherKey="SnapshotTemplateUID")]
		public EntitySet<SnapshotInstance> SnapshotInstances
		{
			get
			{
				return this._SnapshotInstances;
			}
			set
			{
				this._SnapshotInstances.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotSchedule_SnapshotTemplate", Storage="_SnapshotSchedule", ThisKey="SnapshotScheduleUID", OtherKey="SnapshotScheduleUID", IsForeignKey=true)]
		public SnapshotSchedule SnapshotSchedule
		{
			get
			{
				return this._SnapshotSchedule.Entity;
			}
			set
			{
				SnapshotSchedule previousValue = this._SnapshotSchedule.Entity;
				if (((previousValue != value) 
							|| (this._SnapshotSchedule.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._SnapshotSchedule.Entity = null;
						previousValue.SnapshotTemplates.Remove(this);
					}
					this._SnapshotSchedule.Entity = value;
					if ((value != null))
					{
						value.SnapshotTemplates.Add(this);
						this._SnapshotScheduleUID = value.SnapshotScheduleUID;
					}
					else
					{
						this._SnapshotScheduleUID = default(System.Guid);
					}
					this.SendPropertyChanged("SnapshotSchedule");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotStorage_SnapshotTemplate", Storage="_SnapshotStorage", ThisKey="SnapshotStorageUID", OtherKey="SnapshotStorageUID", IsForeignKey=true)]
		public SnapshotStorage SnapshotStorage
		{
			get
			{
				return this._SnapshotStorage.Entity;
			}
			set
			{
				SnapshotStorage previousValue = this._SnapshotStorage.Entity;
				if (((previousValue != value) 
							|| (this._SnapshotStorage.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._SnapshotStorage.Entity = null;
						previousValue.SnapshotTemplates.Remove(this);
					}
					this._SnapshotStorage.Entity = value;
					if ((value != null))
					{
						value.SnapshotTemplates.Add(this);
						this._SnapshotStorageUID = value.SnapshotStorageUID;
					}
					else
					{
						this._SnapshotStorageUID = default(System.Guid);
					}
					this.SendPropertyChanged("SnapshotStorage");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		private void attach_SnapshotDataSets(SnapshotDataSet entity)
		{
			this.SendPropertyChanging();
			entity.SnapshotTemplate = this;
		}
		
		private void detach_SnapshotDataSets(SnapshotDataSet entity)
		{
			this.SendPropertyChanging();
			entity.SnapshotTemplate = null;
		}
		
		private void attach_SnapshotInstances(SnapshotInstance entity)
		{
			this.SendPropertyChanging();
			entity.SnapshotTemplate = this;
		}
		
		private void detach_SnapshotInstances(SnapshotInstance entity)
		{
			this.SendPropertyChanging();
			entity.SnapshotTemplate = null;
		}
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SnapshotCredential")]
	public class SnapshotCredential : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _SnapshotCredentialUID;
		
		private string _UserName;
		
		private string _EncryptedPassword;
		
		private string _CreatedByUserName;
		
		private System.DateTime _CreatedDateTime;
		
		private string _ModifiedByUserName;
		
		private System.DateTime _ModifiedDateTime;
		
		private EntitySet<SnapshotDataSource> _SnapshotDataSources;
		
		private EntitySet<SnapshotStorage> _SnapshotStorages;

		public SnapshotCredential()
		{
			this._SnapshotDataSources = new EntitySet<SnapshotDataSource>(new Action<SnapshotDataSource>(this.attach_SnapshotDataSources), new Action<SnapshotDataSource>(this.detach_SnapshotDataSources));
			this._SnapshotStorages = new EntitySet<SnapshotStorage>(new Action<SnapshotStorage>(this.attach_SnapshotStorages), new Action<SnapshotStorage>(this.detach_SnapshotStorages));
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotCredentialUID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid SnapshotCredentialUID
		{
			get
			{
				return this._SnapshotCredentialUID;
			}
			set
			{
				if ((this._SnapshotCredentialUID != value))
				{
					this.SendPropertyChanging();
					this._SnapshotCredentialUID = value;
					this.SendPropertyChanged("SnapshotCredentialUID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserName", DbType="VarChar(255) NOT NULL", CanBeNull=false)]
		public string UserName
		{
			get
			{
				return this._UserName;
			}
			set
			{
				if ((this._UserName != value))
				{
					this.SendPropertyChanging();
					this._UserName = value;
					this.SendPropertyChanged("UserName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EncryptedPassword", DbType="VarChar(1024) NOT NULL", CanBeNull=false)]
		public string EncryptedPassword
		{
			get
			{
				return this._EncryptedPassword;
			}
			set
			{
				if ((this._EncryptedPassword != value))
				{
					this.SendPropertyChanging();
					this._EncryptedPassword = value;
					this.SendPropertyChanged("EncryptedPassword");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreatedByUserName", DbType="VarChar(255) NOT NULL", CanBeNull=false)]
		public string CreatedByUserName
		{
			get
			{
				return this._CreatedByUserName;
			}
			set
			{
				if ((this._CreatedByUserName != value))
				{
					this.SendPropertyChanging();
					this._CreatedByUserName = value;
					this.SendPropertyChanged("CreatedByUserName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreatedDateTime", DbType="DateTime NOT NULL")]
		public System.DateTime CreatedDateTime
		{
			get
			{
				return this._CreatedDateTime;
			}
			set
			{
				if ((this._CreatedDateTime != value))
				{
					this.SendPropertyChanging();
					this._CreatedDateTime = value;
					this.SendPropertyChanged("CreatedDateTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ModifiedByUserName", DbType="VarChar(255) NOT NULL", CanBeNull=false)]
		public string ModifiedByUserName
		{
			get
			{
				return this._ModifiedByUserName;
			}
			set
			{
				if ((this._ModifiedByUserName != value))
				{
					this.SendPropertyChanging();
					this._ModifiedByUserName = value;
					this.SendPropertyChanged("ModifiedByUserName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ModifiedDateTime", DbType="DateTime NOT NULL")]
		public System.DateTime ModifiedDateTime
		{
			get
			{
				return this._ModifiedDateTime;
			}
			set
			{
				if ((this._ModifiedDateTime != value))
				{
					this.SendPropertyChanging();
					this._ModifiedDateTime = value;
					this.SendPropertyChanged("ModifiedDateTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotCredential_SnapshotDataSource", Storage="_SnapshotDataSources", ThisKey="SnapshotCredentialUID", OtherKey="SnapshotCredentialUID")]
		public EntitySet<SnapshotDataSource> SnapshotDataSources
		{
			get
			{
				return this._SnapshotDataSources;
			}
			set
			{
				this._SnapshotDataSources.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotCredential_SnapshotStorage", Storage="_SnapshotStorages", ThisKey="SnapshotCredentialUID", OtherKey="SnapshotCredentialUID")]
		public EntitySet<SnapshotStorage> SnapshotStorages
		{
			get
			{
				return this._SnapshotStorages;
			}
			set
			{
				this._SnapshotStorages.Assign(value);
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		private void attach_SnapshotDataSources(SnapshotDataSource entity)
		{
			this.SendPropertyChanging();
			entity.SnapshotCredential = this;
		}
		
		private void detach_SnapshotDataSources(SnapshotDataSource entity)
		{
			this.SendPropertyChanging();
			entity.SnapshotCredential = null;
		}
		
		private void attach_SnapshotStorages(SnapshotStorage entity)
		{
			this.SendPropertyChanging();
			entity.SnapshotCredential = this;
		}
		
		private void detach_SnapshotStorages(SnapshotStorage entity)
		{
			this.SendPropertyChanging();
			entity.SnapshotCredential = null;
		}
	}
}
#pragma warning restore 1591
