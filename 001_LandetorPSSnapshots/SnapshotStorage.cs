/*
 * Maps a dbo.SnapshotStorage row to an object. The row holds server name, database name and
 * version columns, the key of a credential and created/modified audit fields. The object sits in
 * two relationships: it is the parent of SnapshotTemplate rows through an EntitySet, and the child
 * of one SnapshotCredential through an EntityRef keyed by SnapshotCredentialUID. Assigning
 * SnapshotCredential updates that credential's SnapshotStorages collection and copies its key
 * here; once the credential reference is loaded or assigned, the key itself can no longer be set.
 * Every scalar setter ignores equal values and otherwise raises PropertyChanging, writes the
 * field, then raises PropertyChanged, with optional partial hooks on both sides.
 */
namespace Landetor.PS.Snapshots
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[Table(Name="dbo.SnapshotStorage")]
	public partial class SnapshotStorage : INotifyPropertyChanging, INotifyPropertyChanged
	{

		private System.Guid _SnapshotStorageUID;

		private string _Name;

		private string _SQLServerName;

		private string _SQLDatabaseName;

		private int _SQLVersion;

		private System.Guid _SnapshotCredentialUID;

		private int _CredentialType;

		private string _CreatedByUserName;

		private System.DateTime _CreatedDateTime;

		private string _ModifiedByUserName;

		private System.DateTime _ModifiedDateTime;

		/// <summary>
		/// Templates that point at this storage. The constructor wires callbacks that keep each
		/// template's SnapshotStorage reference in step with membership.
		/// </summary>
		private EntitySet<SnapshotTemplate> _SnapshotTemplates;

		/// <summary>
		/// Parent credential. It starts empty and unloaded, which lets the raw
		/// SnapshotCredentialUID be set freely until the reference is used.
		/// </summary>
		private EntityRef<SnapshotCredential> _SnapshotCredential;

		public SnapshotStorage()
		{

			this._SnapshotTemplates = new EntitySet<SnapshotTemplate>(new Action<SnapshotTemplate>(this.attach_SnapshotTemplates), new Action<SnapshotTemplate>(this.detach_SnapshotTemplates));

			this._SnapshotCredential = default(EntityRef<SnapshotCredential>);

			// Called after both relationship fields exist, so an implemented OnCreated hook can
			// use them.
			OnCreated();

		}

		[Column(Storage="_SnapshotStorageUID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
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

					this.OnSnapshotStorageUIDChanging(value);

					this.SendPropertyChanging();

					this._SnapshotStorageUID = value;

					this.SendPropertyChanged("SnapshotStorageUID");

					this.OnSnapshotStorageUIDChanged();

				}
			}
		}

		[Column(Storage="_Name", DbType="VarChar(255) NOT NULL", CanBeNull=false)]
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

		/// <summary>
		/// The length limits describe the columns (2048 for this one, 1024 for SQLDatabaseName);
		/// the setters themselves do not check length.
		/// </summary>
		[Column(Storage="_SQLServerName", DbType="VarChar(2048) NOT NULL", CanBeNull=false)]
		public string SQLServerName
		{

			get
			{

				return this._SQLServerName;

			}
			set
			{

				if ((this._SQLServerName != value))
				{

					this.OnSQLServerNameChanging(value);

					this.SendPropertyChanging();

					this._SQLServerName = value;

					this.SendPropertyChanged("SQLServerName");

					this.OnSQLServerNameChanged();

				}
			}
		}

		[Column(Storage="_SQLDatabaseName", DbType="VarChar(1024) NOT NULL", CanBeNull=false)]
		public string SQLDatabaseName
		{

			get
			{

				return this._SQLDatabaseName;

			}
			set
			{

				if ((this._SQLDatabaseName != value))
				{

					this.OnSQLDatabaseNameChanging(value);

					this.SendPropertyChanging();

					this._SQLDatabaseName = value;

					this.SendPropertyChanged("SQLDatabaseName");

					this.OnSQLDatabaseNameChanged();

				}
			}
		}

		[Column(Storage="_SQLVersion", DbType="Int NOT NULL")]
		public int SQLVersion
		{

			get
			{

				return this._SQLVersion;

			}
			set
			{

				if ((this._SQLVersion != value))
				{

					this.OnSQLVersionChanging(value);

					this.SendPropertyChanging();

					this._SQLVersion = value;

					this.SendPropertyChanged("SQLVersion");

					this.OnSQLVersionChanged();

				}
			}
		}

		[Column(Storage="_SnapshotCredentialUID", DbType="UniqueIdentifier NOT NULL")]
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

					// Changing the key alone while a credential entity is loaded or assigned would
					// leave reference and key disagreeing, so the LINQ to SQL exception is thrown.
					// Reassign SnapshotCredential instead.
					if (this._SnapshotCredential.HasLoadedOrAssignedValue)
					{

						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();

					}

					this.OnSnapshotCredentialUIDChanging(value);

					this.SendPropertyChanging();

					this._SnapshotCredentialUID = value;

					this.SendPropertyChanged("SnapshotCredentialUID");

					this.OnSnapshotCredentialUIDChanged();

				}
			}
		}

		[Column(Storage="_CredentialType", DbType="Int NOT NULL")]
		public int CredentialType
		{

			get
			{

				return this._CredentialType;

			}
			set
			{

				// Equal values are skipped, so setting the same CredentialType again raises no
				// events and runs no hooks.
				if ((this._CredentialType != value))
				{

					this.OnCredentialTypeChanging(value);

					this.SendPropertyChanging();

					this._CredentialType = value;

					this.SendPropertyChanged("CredentialType");

					this.OnCredentialTypeChanged();

				}
			}
		}

		[Column(Storage="_CreatedByUserName", DbType="VarChar(255) NOT NULL", CanBeNull=false)]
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

		[Column(Storage="_CreatedDateTime", DbType="DateTime NOT NULL")]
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

		[Column(Storage="_ModifiedByUserName", DbType="VarChar(255) NOT NULL", CanBeNull=false)]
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

		[Column(Storage="_ModifiedDateTime", DbType="DateTime NOT NULL")]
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

		[System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotStorage_SnapshotTemplate", Storage="_SnapshotTemplates", ThisKey="SnapshotStorageUID", OtherKey="SnapshotStorageUID")]
		public EntitySet<SnapshotTemplate> SnapshotTemplates
		{

			get
			{

				return this._SnapshotTemplates;

			}
			set
			{

				// Assign refills the existing set rather than replacing the field, which keeps the
				// constructor's callbacks in place.
				this._SnapshotTemplates.Assign(value);

			}
		}

		[System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotCredential_SnapshotStorage", Storage="_SnapshotCredential", ThisKey="SnapshotCredentialUID", OtherKey="SnapshotCredentialUID", IsForeignKey=true)]
		public SnapshotCredential SnapshotCredential
		{

			get
			{

				return this._SnapshotCredential.Entity;

			}
			set
			{

				SnapshotCredential previousValue = this._SnapshotCredential.Entity;

				// The second test lets a first assignment of the same entity, or of null, go
				// through while the reference is still unloaded, so the reference becomes marked
				// as assigned.
				if (((previousValue != value) || (this._SnapshotCredential.HasLoadedOrAssignedValue == false)))
				{

					this.SendPropertyChanging();

					if ((previousValue != null))
					{

						// The reference is cleared before removing this storage from the old
						// credential's collection. A callback that then sets this property to null
						// finds no change and returns, which avoids a loop.
						this._SnapshotCredential.Entity = null;

						previousValue.SnapshotStorages.Remove(this);

					}

					this._SnapshotCredential.Entity = value;

					if ((value != null))
					{

						// Adding this storage to the new credential's SnapshotStorages keeps the
						// parent's collection in step with this reference.
						value.SnapshotStorages.Add(this);

						// Written to the field because the public SnapshotCredentialUID setter
						// throws once the reference holds a value. For example, moving from
						// credential A to B removes this storage from A's set, adds it to B's and
						// leaves B's key here.
						this._SnapshotCredentialUID = value.SnapshotCredentialUID;

					}

					else
					{

						// With no credential, the key reverts to the default Guid.
						this._SnapshotCredentialUID = default(System.Guid);

					}

					this.SendPropertyChanged("SnapshotCredential");

				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{

			if ((this.PropertyChanging != null))
			{

				// The same shared empty-name args go with every changing notice, including the
				// notices from attach and detach.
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

		private void attach_SnapshotTemplates(SnapshotTemplate entity)
		{

			// PropertyChanging is raised on this storage before the template's reference changes,
			// so listeners see the parent marked as changing.
			this.SendPropertyChanging();

			entity.SnapshotStorage = this;

		}

		private void detach_SnapshotTemplates(SnapshotTemplate entity)
		{

			this.SendPropertyChanging();

			// Removing a template from the set clears its SnapshotStorage reference.
			entity.SnapshotStorage = null;

		}

		#region Extensibility Method Definitions
        static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		partial void OnCreated();
		partial void OnSnapshotStorageUIDChanging(System.Guid value);
		partial void OnSnapshotStorageUIDChanged();
		partial void OnNameChanging(string value);
		partial void OnNameChanged();
		partial void OnSQLServerNameChanging(string value);
		partial void OnSQLServerNameChanged();
		partial void OnSQLDatabaseNameChanging(string value);
		partial void OnSQLDatabaseNameChanged();
		partial void OnSQLVersionChanging(int value);
		partial void OnSQLVersionChanged();
		/// <summary>
		/// Each pair of partial hooks surrounds one property change: Changing receives the incoming
		/// value before the write, and Changed runs after PropertyChanged.
		/// </summary>
		partial void OnSnapshotCredentialUIDChanging(System.Guid value);
		partial void OnSnapshotCredentialUIDChanged();
		partial void OnCredentialTypeChanging(int value);
		partial void OnCredentialTypeChanged();
		partial void OnCreatedByUserNameChanging(string value);
		partial void OnCreatedByUserNameChanged();
		partial void OnCreatedDateTimeChanging(System.DateTime value);
		partial void OnCreatedDateTimeChanged();
		partial void OnModifiedByUserNameChanging(string value);
		partial void OnModifiedByUserNameChanged();
		partial void OnModifiedDateTimeChanging(System.DateTime value);
		partial void OnModifiedDateTimeChanged();
		#endregion

	}

}
