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

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SnapshotIndex")]
	public partial class SnapshotIndex : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _SnapshotDataSetIndexUID;
		
		private System.Guid _SnapshotDataSetUID;
		
		private string _Name;
		
		private bool _Enabled;
		
		private int _Type;
		
		private bool _IsUnique;
		
		private string _ViolationUserMessage;
		
		private string _FieldNames;
		
		private string _CreatedByUserName;
		
		private System.DateTime _CreatedDateTime;
		
		private string _ModifiedByUserName;
		
		private System.DateTime _ModifiedDateTime;

		private EntityRef<SnapshotDataSet> _SnapshotDataSet;
		
		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnSnapshotDataSetIndexUIDChanging(System.Guid value);
		partial void OnSnapshotDataSetIndexUIDChanged();
		partial void OnSnapshotDataSetUIDChanging(System.Guid value);
		partial void OnSnapshotDataSetUIDChanged();
		partial void OnNameChanging(string value);
		partial void OnNameChanged();
		partial void OnEnabledChanging(bool value);
		partial void OnEnabledChanged();
		partial void OnTypeChanging(int value);
		partial void OnTypeChanged();
		partial void OnIsUniqueChanging(bool value);
		partial void OnIsUniqueChanged();
		partial void OnViolationUserMessageChanging(string value);
		partial void OnViolationUserMessageChanged();
		partial void OnFieldNamesChanging(string value);
		partial void OnFieldNamesChanged();
		partial void OnCreatedByUserNameChanging(string value);
		partial void OnCreatedByUserNameChanged();
		partial void OnCreatedDateTimeChanging(System.DateTime value);
		partial void OnCreatedDateTimeChanged();
		partial void OnModifiedByUserNameChanging(string value);
		partial void OnModifiedByUserNameChanged();
		partial void OnModifiedDateTimeChanging(System.DateTime value);
		partial void OnModifiedDateTimeChanged();
		#endregion

		public SnapshotIndex()
		{
			this._SnapshotDataSet = default(EntityRef<SnapshotDataSet>);
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotDataSetIndexUID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid SnapshotDataSetIndexUID
		{
			get
			{
				return this._SnapshotDataSetIndexUID;
			}
			set
			{
				if ((this._SnapshotDataSetIndexUID != value))
				{
					this.OnSnapshotDataSetIndexUIDChanging(value);
					this.SendPropertyChanging();
					this._SnapshotDataSetIndexUID = value;
					this.SendPropertyChanged("SnapshotDataSetIndexUID");
					this.OnSnapshotDataSetIndexUIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotDataSetUID", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid SnapshotDataSetUID
		{
			get
			{
				return this._SnapshotDataSetUID;
			}
			set
			{
				if ((this._SnapshotDataSetUID != value))
				{
					if (this._SnapshotDataSet.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnSnapshotDataSetUIDChanging(value);
					this.SendPropertyChanging();
					this._SnapshotDataSetUID = value;
					this.SendPropertyChanged("SnapshotDataSetUID");
					this.OnSnapshotDataSetUIDChanged();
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
					this.OnNameChanging(value);
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
					this.OnNameChanged();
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
					this.OnEnabledChanging(value);
					this.SendPropertyChanging();
					this._Enabled = value;
					this.SendPropertyChanged("Enabled");
					this.OnEnabledChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Type", DbType="Int NOT NULL")]
		public int Type
		{
			get
			{
				return this._Type;
			}
			set
			{
				if ((this._Type != value))
				{
					this.OnTypeChanging(value);
					this.SendPropertyChanging();
					this._Type = value;
					this.SendPropertyChanged("Type");
					this.OnTypeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsUnique", DbType="Bit NOT NULL")]
		public bool IsUnique
		{
			get
			{
				return this._IsUnique;
			}
			set
			{
				if ((this._IsUnique != value))
				{
					this.OnIsUniqueChanging(value);
					this.SendPropertyChanging();
					this._IsUnique = value;
					this.SendPropertyChanged("IsUnique");
					this.OnIsUniqueChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ViolationUserMessage", DbType="VarChar(255) NOT NULL", CanBeNull=false)]
		public string ViolationUserMessage
		{
			get
			{
				return this._ViolationUserMessage;
			}
			set
			{
				if ((this._ViolationUserMessage != value))
				{
					this.OnViolationUserMessageChanging(value);
					this.SendPropertyChanging();
					this._ViolationUserMessage = value;
					this.SendPropertyChanged("ViolationUserMessage");
					this.OnViolationUserMessageChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FieldNames", DbType="VarChar(2048) NOT NULL", CanBeNull=false)]
		public string FieldNames
		{
			get
			{
				return this._FieldNames;
			}
			set
			{
				if ((this._FieldNames != value))
				{
					this.OnFieldNamesChanging(value);
					this.SendPropertyChanging();
					this._FieldNames = value;
					this.SendPropertyChanged("FieldNames");
					this.OnFieldNamesChanged();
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
					this.OnCreatedByUserNameChanging(value);
					this.SendPropertyChanging();
					this._CreatedByUserName = value;
					this.SendPropertyChanged("CreatedByUserName");
					this.OnCreatedByUserNameChanged();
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
					this.OnCreatedDateTimeChanging(value);
					this.SendPropertyChanging();
					this._CreatedDateTime = value;
					this.SendPropertyChanged("CreatedDateTime");
					this.OnCreatedDateTimeChanged();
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
					this.OnModifiedByUserNameChanging(value);
					this.SendPropertyChanging();
					this._ModifiedByUserName = value;
					this.SendPropertyChanged("ModifiedByUserName");
					this.OnModifiedByUserNameChanged();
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
					this.OnModifiedDateTimeChanging(value);
					this.SendPropertyChanging();
					this._ModifiedDateTime = value;
					this.SendPropertyChanged("ModifiedDateTime");
					this.OnModifiedDateTimeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotDataSet_SnapshotIndex", Storage="_SnapshotDataSet", ThisKey="SnapshotDataSetUID", OtherKey="SnapshotDataSetUID", IsForeignKey=true)]
		public SnapshotDataSet SnapshotDataSet
		{
			get
			{
				return this._SnapshotDataSet.Entity;
			}
			set
			{
				SnapshotDataSet previousValue = this._SnapshotDataSet.Entity;
				if (((previousValue != value) 
							|| (this._SnapshotDataSet.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._SnapshotDataSet.Entity = null;
						previousValue.SnapshotIndexes.Remove(this);
					}
					this._SnapshotDataSet.Entity = value;
					if ((value != null))
					{
						value.SnapshotIndexes.Add(this);
						this._SnapshotDataSetUID = value.SnapshotDataSetUID;
					}
					else
					{
						this._SnapshotDataSetUID = default(System.Guid);
					}
					this.SendPropertyChanged("SnapshotDataSet");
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
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SnapshotInstance")]
	public partial class SnapshotInstance : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _SnapshotInstanceUID;
		
		private System.Guid _SnapshotTemplateUID;
		
		private string _Name;
		
		private System.DateTime _ScheduledDateTime;
		
		private int _Status;
		
		private int _OperationPercentageComplete;
		
		private System.Nullable<System.DateTime> _ProcessingStartDateTime;
		
		private System.Nullable<System.DateTime> _ProcessingFinishedDateTime;
		
		private string _StatusDescription;
		
		private string _CreatedByUserName;
		
		private System.DateTime _CreatedDateTime;
		
		private string _ModifiedByUserName;
		
		private System.DateTime _ModifiedDateTime;

		private EntityRef<SnapshotTemplate> _SnapshotTemplate;
		
		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnSnapshotInstanceUIDChanging(System.Guid value);
		partial void OnSnapshotInstanceUIDChanged();
		partial void OnSnapshotTemplateUIDChanging(System.Guid value);
		partial void OnSnapshotTemplateUIDChanged();
		partial void OnNameChanging(string value);
		partial void OnNameChanged();
		partial void OnScheduledDateTimeChanging(System.DateTime value);
		partial void OnScheduledDateTimeChanged();
		partial void OnStatusChanging(int value);
		partial void OnStatusChanged();
		partial void OnOperationPercentageCompleteChanging(int value);
		partial void OnOperationPercentageCompleteChanged();
		partial void OnProcessingStartDateTimeChanging(System.Nullable<System.DateTime> value);
		partial void OnProcessingStartDateTimeChanged();
		partial void OnProcessingFinishedDateTimeChanging(System.Nullable<System.DateTime> value);
		partial void OnProcessingFinishedDateTimeChanged();
		partial void OnStatusDescriptionChanging(string value);
		partial void OnStatusDescriptionChanged();
		partial void OnCreatedByUserNameChanging(string value);
		partial void OnCreatedByUserNameChanged();
		partial void OnCreatedDateTimeChanging(System.DateTime value);
		partial void OnCreatedDateTimeChanged();
		partial void OnModifiedByUserNameChanging(string value);
		partial void OnModifiedByUserNameChanged();
		partial void OnModifiedDateTimeChanging(System.DateTime value);
		partial void OnModifiedDateTimeChanged();
		#endregion

		public SnapshotInstance()
		{
			this._SnapshotTemplate = default(EntityRef<SnapshotTemplate>);
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotInstanceUID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid SnapshotInstanceUID
		{
			get
			{
				return this._SnapshotInstanceUID;
			}
			set
			{
				if ((this._SnapshotInstanceUID != value))
				{
					this.OnSnapshotInstanceUIDChanging(value);
					this.SendPropertyChanging();
					this._SnapshotInstanceUID = value;
					this.SendPropertyChanged("SnapshotInstanceUID");
					this.OnSnapshotInstanceUIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotTemplateUID", DbType="UniqueIdentifier NOT NULL")]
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
					if (this._SnapshotTemplate.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnSnapshotTemplateUIDChanging(value);
					this.SendPropertyChanging();
					this._SnapshotTemplateUID = value;
					this.SendPropertyChanged("SnapshotTemplateUID");
					this.OnSnapshotTemplateUIDChanged();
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
					this.OnNameChanging(value);
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
					this.OnNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ScheduledDateTime", DbType="DateTime NOT NULL")]
		public System.DateTime ScheduledDateTime
		{
			get
			{
				return this._ScheduledDateTime;
			}
			set
			{
				if ((this._ScheduledDateTime != value))
				{
					this.OnScheduledDateTimeChanging(value);
					this.SendPropertyChanging();
					this._ScheduledDateTime = value;
					this.SendPropertyChanged("ScheduledDateTime");
					this.OnScheduledDateTimeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Status", DbType="Int NOT NULL")]
		public int Status
		{
			get
			{
				return this._Status;
			}
			set
			{
				if ((this._Status != value))
				{
					this.OnStatusChanging(value);
					this.SendPropertyChanging();
					this._Status = value;
					this.SendPropertyChanged("Status");
					this.OnStatusChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OperationPercentageComplete", DbType="Int NOT NULL")]
		public int OperationPercentageComplete
		{
			get
			{
				return this._OperationPercentageComplete;
			}
			set
			{
				if ((this._OperationPercentageComplete != value))
				{
					this.OnOperationPercentageCompleteChanging(value);
					this.SendPropertyChanging();
					this._OperationPercentageComplete = value;
					this.SendPropertyChanged("OperationPercentageComplete");
					this.OnOperationPercentageCompleteChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProcessingStartDateTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> ProcessingStartDateTime
		{
			get
			{
				return this._ProcessingStartDateTime;
			}
			set
			{
				if ((this._ProcessingStartDateTime != value))
				{
					this.OnProcessingStartDateTimeChanging(value);
					this.SendPropertyChanging();
					this._ProcessingStartDateTime = value;
					this.SendPropertyChanged("ProcessingStartDateTime");
					this.OnProcessingStartDateTimeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProcessingFinishedDateTime", DbType="DateTime")]
		public System.Nullable<System.DateTime> ProcessingFinishedDateTime
		{
			get
			{
				return this._ProcessingFinishedDateTime;
			}
			set
			{
				if ((this._ProcessingFinishedDateTime != value))
				{
					this.OnProcessingFinishedDateTimeChanging(value);
					this.SendPropertyChanging();
					this._ProcessingFinishedDateTime = value;
					this.SendPropertyChanged("ProcessingFinishedDateTime");
					this.OnProcessingFinishedDateTimeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StatusDescription", DbType="VarChar(1024) NOT NULL", CanBeNull=false)]
		public string StatusDescription
		{
			get
			{
				return this._StatusDescription;
			}
			set
			{
				if ((this._StatusDescription != value))
				{
					this.OnStatusDescriptionChanging(value);
					this.SendPropertyChanging();
					this._StatusDescription = value;
					this.SendPropertyChanged("StatusDescription");
					this.OnStatusDescriptionChanged();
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
					this.OnCreatedByUserNameChanging(value);
					this.SendPropertyChanging();
					this._CreatedByUserName = value;
					this.SendPropertyChanged("CreatedByUserName");
					this.OnCreatedByUserNameChanged();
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
					this.OnCreatedDateTimeChanging(value);
					this.SendPropertyChanging();
					this._CreatedDateTime = value;
					this.SendPropertyChanged("CreatedDateTime");
					this.OnCreatedDateTimeChanged();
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
					this.OnModifiedByUserNameChanging(value);
					this.SendPropertyChanging();
					this._ModifiedByUserName = value;
					this.SendPropertyChanged("ModifiedByUserName");
					this.OnModifiedByUserNameChanged();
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
					this.OnModifiedDateTimeChanging(value);
					this.SendPropertyChanging();
					this._ModifiedDateTime = value;
					this.SendPropertyChanged("ModifiedDateTime");
					this.OnModifiedDateTimeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotTemplate_SnapshotInstance", Storage="_SnapshotTemplate", ThisKey="SnapshotTemplateUID", OtherKey="SnapshotTemplateUID", IsForeignKey=true)]
		public SnapshotTemplate SnapshotTemplate
		{
			get
			{
				return this._SnapshotTemplate.Entity;
			}
			set
			{
				SnapshotTemplate previousValue = this._SnapshotTemplate.Entity;
				if (((previousValue != value) 
							|| (this._SnapshotTemplate.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._SnapshotTemplate.Entity = null;
						previousValue.SnapshotInstances.Remove(this);
					}
					this._SnapshotTemplate.Entity = value;
					if ((value != null))
					{
						value.SnapshotInstances.Add(this);
						this._SnapshotTemplateUID = value.SnapshotTemplateUID;
					}
					else
					{
						this._SnapshotTemplateUID = default(System.Guid);
					}
					this.SendPropertyChanged("SnapshotTemplate");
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
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SnapshotInstanceStatus")]
	public partial class SnapshotInstanceStatus : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _SnapshotInstanceStatus1;
		
		private string _Name;
		
		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnSnapshotInstanceStatus1Changing(int value);
		partial void OnSnapshotInstanceStatus1Changed();
		partial void OnNameChanging(string value);
		partial void OnNameChanged();
		#endregion

		public SnapshotInstanceStatus()
		{
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="SnapshotInstanceStatus", Storage="_SnapshotInstanceStatus1", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int SnapshotInstanceStatus1
		{
			get
			{
				return this._SnapshotInstanceStatus1;
			}
			set
			{
				if ((this._SnapshotInstanceStatus1 != value))
				{
					this.OnSnapshotInstanceStatus1Changing(value);
					this.SendPropertyChanging();
					this._SnapshotInstanceStatus1 = value;
					this.SendPropertyChanged("SnapshotInstanceStatus1");
					this.OnSnapshotInstanceStatus1Changed();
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
					this.OnNameChanging(value);
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
					this.OnNameChanged();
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
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SnapshotLog")]
	public partial class SnapshotLog : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _SnapshotLogUID;
		
		private System.DateTime _EntryCreatedDateTime;
		
		private int _SnapshotEntity;
		
		private System.Guid _SnapshotEntityUID;
		
		private int _Severity;
		
		private string _Message;
		
		private string _Details;
		
		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnSnapshotLogUIDChanging(System.Guid value);
		partial void OnSnapshotLogUIDChanged();
		partial void OnEntryCreatedDateTimeChanging(System.DateTime value);
		partial void OnEntryCreatedDateTimeChanged();
		partial void OnSnapshotEntityChanging(int value);
		partial void OnSnapshotEntityChanged();
		partial void OnSnapshotEntityUIDChanging(System.Guid value);
		partial void OnSnapshotEntityUIDChanged();
		partial void OnSeverityChanging(int value);
		partial void OnSeverityChanged();
		partial void OnMessageChanging(string value);
		partial void OnMessageChanged();
		partial void OnDetailsChanging(string value);
		partial void OnDetailsChanged();
		#endregion

		public SnapshotLog()
		{
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotLogUID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid SnapshotLogUID
		{
			get
			{
				return this._SnapshotLogUID;
			}
			set
			{
				if ((this._SnapshotLogUID != value))
				{
					this.OnSnapshotLogUIDChanging(value);
					this.SendPropertyChanging();
					this._SnapshotLogUID = value;
					this.SendPropertyChanged("SnapshotLogUID");
					this.OnSnapshotLogUIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EntryCreatedDateTime", DbType="DateTime NOT NULL")]
		public System.DateTime EntryCreatedDateTime
		{
			get
			{
				return this._EntryCreatedDateTime;
			}
			set
			{
				if ((this._EntryCreatedDateTime != value))
				{
					this.OnEntryCreatedDateTimeChanging(value);
					this.SendPropertyChanging();
					this._EntryCreatedDateTime = value;
					this.SendPropertyChanged("EntryCreatedDateTime");
					this.OnEntryCreatedDateTimeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotEntity", DbType="Int NOT NULL")]
		public int SnapshotEntity
		{
			get
			{
				return this._SnapshotEntity;
			}
			set
			{
				if ((this._SnapshotEntity != value))
				{
					this.OnSnapshotEntityChanging(value);
					this.SendPropertyChanging();
					this._SnapshotEntity = value;
					this.SendPropertyChanged("SnapshotEntity");
					this.OnSnapshotEntityChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotEntityUID", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid SnapshotEntityUID
		{
			get
			{
				return this._SnapshotEntityUID;
			}
			set
			{
				if ((this._SnapshotEntityUID != value))
				{
					this.OnSnapshotEntityUIDChanging(value);
					this.SendPropertyChanging();
					this._SnapshotEntityUID = value;
					this.SendPropertyChanged("SnapshotEntityUID");
					this.OnSnapshotEntityUIDChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Severity", DbType="Int NOT NULL")]
		public int Severity
		{
			get
			{
				return this._Severity;
			}
			set
			{
				if ((this._Severity != value))
				{
					this.OnSeverityChanging(value);
					this.SendPropertyChanging();
					this._Severity = value;
					this.SendPropertyChanged("Severity");
					this.OnSeverityChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Message", DbType="VarChar(255) NOT NULL", CanBeNull=false)]
		public string Message
		{
			get
			{
				return this._Message;
			}
			set
			{
				if ((this._Message != value))
				{
					this.OnMessageChanging(value);
					this.SendPropertyChanging();
					this._Message = value;
					this.SendPropertyChanged("Message");
					this.OnMessageChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Details", DbType="NText", UpdateCheck=UpdateCheck.Never)]
		public string Details
		{
			get
			{
				return this._Details;
			}
			set
			{
				if ((this._Details != value))
				{
					this.OnDetailsChanging(value);
					this.SendPropertyChanging();
					this._Details = value;
					this.SendPropertyChanged("Details");
					this.OnDetailsChanged();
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
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SnapshotLogSeverity")]
	public partial class SnapshotLogSeverity : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _SnapshotLogSeverity1;
		
		private string _Name;
		
		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnSnapshotLogSeverity1Changing(int value);
		partial void OnSnapshotLogSeverity1Changed();
		partial void OnNameChanging(string value);
		partial void OnNameChanged();
		#endregion

		public SnapshotLogSeverity()
		{
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="SnapshotLogSeverity", Storage="_SnapshotLogSeverity1", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int SnapshotLogSeverity1
		{
			get
			{
				return this._SnapshotLogSeverity1;
			}
			set
			{
				if ((this._SnapshotLogSeverity1 != value))
				{
					this.OnSnapshotLogSeverity1Changing(value);
					this.SendPropertyChanging();
					this._SnapshotLogSeverity1 = value;
					this.SendPropertyChanged("SnapshotLogSeverity1");
					this.OnSnapshotLogSeverity1Changed();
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
					this.OnNameChanging(value);
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
					this.OnNameChanged();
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
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SnapshotPreparedDataSet")]
	public partial class SnapshotPreparedDataSet : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _SnapshotPreparedDataSetUID;
		
		private string _Name;
		
		private string _Description;
		
		private string _SourceQueryString;
		
		private int _SourceQueryTimeoutMinutes;
		
		private string _TargetTableName;

		private EntitySet<SnapshotPreparedIndex> _SnapshotPreparedIndexes;
		
		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnSnapshotPreparedDataSetUIDChanging(System.Guid value);
		partial void OnSnapshotPreparedDataSetUIDChanged();
		partial void OnNameChanging(string value);
		partial void OnNameChanged();
		partial void OnDescriptionChanging(string value);
		partial void OnDescriptionChanged();
		partial void OnSourceQueryStringChanging(string value);
		partial void OnSourceQueryStringChanged();
		partial void OnSourceQueryTimeoutMinutesChanging(int value);
		partial void OnSourceQueryTimeoutMinutesChanged();
		partial void OnTargetTableNameChanging(string value);
		partial void OnTargetTableNameChanged();
		#endregion

		public SnapshotPreparedDataSet()
		{
			this._SnapshotPreparedIndexes = new EntitySet<SnapshotPreparedIndex>(new Action<SnapshotPreparedIndex>(this.attach_SnapshotPreparedIndexes), new Action<SnapshotPreparedIndex>(this.detach_SnapshotPreparedIndexes));
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotPreparedDataSetUID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid SnapshotPreparedDataSetUID
		{
			get
			{
				return this._SnapshotPreparedDataSetUID;
			}
			set
			{
				if ((this._SnapshotPreparedDataSetUID != value))
				{
					this.OnSnapshotPreparedDataSetUIDChanging(value);
					this.SendPropertyChanging();
					this._SnapshotPreparedDataSetUID = value;
					this.SendPropertyChanged("SnapshotPreparedDataSetUID");
					this.OnSnapshotPreparedDataSetUIDChanged();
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
					this.OnNameChanging(value);
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
					this.OnNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Description", DbType="NText NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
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
					this.OnDescriptionChanging(value);
					this.SendPropertyChanging();
					this._Description = value;
					this.SendPropertyChanged("Description");
					this.OnDescriptionChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SourceQueryString", DbType="NText NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string SourceQueryString
		{
			get
			{
				return this._SourceQueryString;
			}
			set
			{
				if ((this._SourceQueryString != value))
				{
					this.OnSourceQueryStringChanging(value);
					this.SendPropertyChanging();
					this._SourceQueryString = value;
					this.SendPropertyChanged("SourceQueryString");
					this.OnSourceQueryStringChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SourceQueryTimeoutMinutes", DbType="Int NOT NULL")]
		public int SourceQueryTimeoutMinutes
		{
			get
			{
				return this._SourceQueryTimeoutMinutes;
			}
			set
			{
				if ((this._SourceQueryTimeoutMinutes != value))
				{
					this.OnSourceQueryTimeoutMinutesChanging(value);
					this.SendPropertyChanging();
					this._SourceQueryTimeoutMinutes = value;
					this.SendPropertyChanged("SourceQueryTimeoutMinutes");
					this.OnSourceQueryTimeoutMinutesChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TargetTableName", DbType="VarChar(255) NOT NULL", CanBeNull=false)]
		public string TargetTableName
		{
			get
			{
				return this._TargetTableName;
			}
			set
			{
				if ((this._TargetTableName != value))
				{
					this.OnTargetTableNameChanging(value);
					this.SendPropertyChanging();
					this._TargetTableName = value;
					this.SendPropertyChanged("TargetTableName");
					this.OnTargetTableNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotPreparedDataSet_SnapshotPreparedIndex", Storage="_SnapshotPreparedIndexes", ThisKey="SnapshotPreparedDataSetUID", OtherKey="SnapshotPreparedDataSetUID")]
		public EntitySet<SnapshotPreparedIndex> SnapshotPreparedIndexes
		{
			get
			{
				return this._SnapshotPreparedIndexes;
			}
			set
			{
				this._SnapshotPreparedIndexes.Assign(value);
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
		
		private void attach_SnapshotPreparedIndexes(SnapshotPreparedIndex entity)
		{
			this.SendPropertyChanging();
			entity.SnapshotPreparedDataSet = this;
		}
		
		private void detach_SnapshotPreparedIndexes(SnapshotPreparedIndex entity)
		{
			this.SendPropertyChanging();
			entity.SnapshotPreparedDataSet = null;
		}
	}
}
#pragma warning restore 1591
