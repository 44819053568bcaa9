/*
 * Maps a row of dbo.SnapshotDataSource: a connection string, integer data-source and credential
 * type values, audit names and times, one referenced credential and the data sets that use this
 * source. Setters raise PropertyChanging before a real change and PropertyChanged after it.
 * SnapshotDataSets here and SnapshotDataSet.SnapshotDataSource are the two ends of one
 * association. Adding or removing a data set runs a callback that sets or clears that data set's
 * SnapshotDataSource, and that setter then updates the data set's key. The credential link uses
 * the same Guid-plus-EntityRef pairing as the data set's foreign keys.
 */
namespace Landetor.PS.Snapshots {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// Row type for dbo.SnapshotDataSource. Storage names the backing fields, so rows read from the
	/// database fill those fields without running the setters.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SnapshotDataSource")]
	public class SnapshotDataSource : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// A single empty-name args object is reused for every PropertyChanging raise.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _SnapshotDataSourceUID;
		
		private string _Name;
		
		private string _Description;
		
		/// <summary>
		/// Kept as a plain int; the setter checks neither range nor allowed values.
		/// </summary>
		private int _DataSourceType;
		
		private System.Guid _SnapshotCredentialUID;
		
		private int _CredentialType;
		
		private string _DataSourceConnectionString;
		
		private string _CreatedByUserName;
		
		private System.DateTime _CreatedDateTime;
		
		private string _ModifiedByUserName;
		
		private System.DateTime _ModifiedDateTime;
		
		/// <summary>
		/// The data sets whose SnapshotDataSourceUID equals this row's key.
		/// </summary>
		private EntitySet<SnapshotDataSet> _SnapshotDataSets;
		
		private EntityRef<SnapshotCredential> _SnapshotCredential;
		
		public SnapshotDataSource()
		{
			// The callbacks tie membership in this set to each data set's SnapshotDataSource
			// property, so both sides change together.
			this._SnapshotDataSets = new EntitySet<SnapshotDataSet>(new Action<SnapshotDataSet>(this.attach_SnapshotDataSets), new Action<SnapshotDataSet>(this.detach_SnapshotDataSets));
			this._SnapshotCredential = default(EntityRef<SnapshotCredential>);
		}
		
		/// <summary>
		/// Primary key; SnapshotDataSet rows point to it through their SnapshotDataSourceUID.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotDataSourceUID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid SnapshotDataSourceUID
		{
			get
			{
				return this._SnapshotDataSourceUID;
			}
			set
			{
				if ((this._SnapshotDataSourceUID != value))
				{
					this.SendPropertyChanging();
					this._SnapshotDataSourceUID = value;
					this.SendPropertyChanged("SnapshotDataSourceUID");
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DataSourceType", DbType="Int NOT NULL")]
		public int DataSourceType
		{
			get
			{
				return this._DataSourceType;
			}
			set
			{
				if ((this._DataSourceType != value))
				{
					this.SendPropertyChanging();
					this._DataSourceType = value;
					this.SendPropertyChanged("DataSourceType");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotCredentialUID", DbType="UniqueIdentifier NOT NULL")]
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
					// Once the credential reference is loaded or assigned, a different Guid here
					// throws ForeignKeyReferenceAlreadyHasValueException; change the credential
					// through SnapshotCredential instead.
					if (this._SnapshotCredential.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SnapshotCredentialUID = value;
					this.SendPropertyChanged("SnapshotCredentialUID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CredentialType", DbType="Int NOT NULL")]
		public int CredentialType
		{
			get
			{
				return this._CredentialType;
			}
			set
			{
				if ((this._CredentialType != value))
				{
					this.SendPropertyChanging();
					this._CredentialType = value;
					this.SendPropertyChanged("CredentialType");
				}
			}
		}
		
		/// <summary>
		/// The column holds up to 2048 characters; the setter stores any string without checking
		/// its length.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DataSourceConnectionString", DbType="VarChar(2048) NOT NULL", CanBeNull=false)]
		public string DataSourceConnectionString
		{
			get
			{
				return this._DataSourceConnectionString;
			}
			set
			{
				if ((this._DataSourceConnectionString != value))
				{
					this.SendPropertyChanging();
					this._DataSourceConnectionString = value;
					this.SendPropertyChanged("DataSourceConnectionString");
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
		
		/// <summary>
		/// One-to-many link from this source to the data sets that carry its key.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotDataSource_SnapshotDataSet", Storage="_SnapshotDataSets", ThisKey="SnapshotDataSourceUID", OtherKey="SnapshotDataSourceUID")]
		public EntitySet<SnapshotDataSet> SnapshotDataSets
		{
			get
			{
				return this._SnapshotDataSets;
			}
			set
			{
				// Assign replaces the items in the existing set, so the attach and detach
				// callbacks fire for each item added or removed.
				this._SnapshotDataSets.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotCredential_SnapshotDataSource", Storage="_SnapshotCredential", ThisKey="SnapshotCredentialUID", OtherKey="SnapshotCredentialUID", IsForeignKey=true)]
		public SnapshotCredential SnapshotCredential
		{
			get
			{
				return this._SnapshotCredential.Entity;
			}
			set
			{
				SnapshotCredential previousValue = this._SnapshotCredential.Entity;
				// Goes ahead on a different credential, or on the first assignment to a reference
				// with nothing loaded, so assigning null there is still recorded.
				if (((previousValue != value) 
							|| (this._SnapshotCredential.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before Remove, so a callback that unsets this
						// property finds nothing left to change.
						this._SnapshotCredential.Entity = null;
						previousValue.SnapshotDataSources.Remove(this);
					}
					// Set before Add, so a callback that assigns this credential back is a no-op.
					this._SnapshotCredential.Entity = value;
					if ((value != null))
					{
						value.SnapshotDataSources.Add(this);
						// Copies the credential's key into the column; assigning null instead
						// resets it to default(Guid).
						this._SnapshotCredentialUID = value.SnapshotCredentialUID;
					}
					else
					{
						this._SnapshotCredentialUID = default(System.Guid);
					}
					this.SendPropertyChanged("SnapshotCredential");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised before any mapped field changes, so a listener can capture the old state first.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Raised once the new value is stored, naming the property that changed.
		/// </summary>
		protected virtual void SendPropertyChanged(string propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// Runs when a data set is added. It assigns that data set's SnapshotDataSource to this
		/// row, and that setter detaches the data set from any previous source and copies this
		/// row's key into its SnapshotDataSourceUID.
		/// </summary>
		private void attach_SnapshotDataSets(SnapshotDataSet entity)
		{
			this.SendPropertyChanging();
			entity.SnapshotDataSource = this;
		}
		
		/// <summary>
		/// Runs when a data set is removed. It clears that data set's SnapshotDataSource, whose
		/// setter resets the data set's SnapshotDataSourceUID to default(Guid).
		/// </summary>
		private void detach_SnapshotDataSets(SnapshotDataSet entity)
		{
			this.SendPropertyChanging();
			entity.SnapshotDataSource = null;
		}
	}
}
