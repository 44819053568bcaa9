/*
 * Maps one row of dbo.SnapshotDataSet so LINQ to SQL can query, track and save it. A row holds a
 * source query with a timeout in minutes, a target table name, enabled and block-insert flags, and
 * audit names and times, and it links to one data source, one template and many indexes. Each
 * setter raises PropertyChanging before a real change and PropertyChanged after it, so a listener
 * can record the old value first. Each foreign key is held twice, as a Guid column and as an
 * EntityRef. The navigation setters keep the Guid, the reference and the partner's collection in
 * step, and the raw Guid setters refuse a new value once the reference is loaded or assigned.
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
	/// Row type for dbo.SnapshotDataSet. Each mapped property names its backing field in Storage,
	/// so when LINQ to SQL fills an object from a query it writes those fields directly, without
	/// running the setters' checks or events.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SnapshotDataSet")]
	public class SnapshotDataSet : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared args object with an empty property name serves every PropertyChanging raise,
		/// so no allocation is made per change, but listeners cannot tell from it which property is
		/// about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _SnapshotDataSetUID;
		
		private string _Name;
		
		private string _Description;
		
		private bool _Enabled;
		
		private System.Guid _SnapshotDataSourceUID;
		
		private System.Guid _SnapshotTemplateUID;
		
		private string _SourceQueryString;
		
		private int _SourceQueryTimeoutMinutes;
		
		private string _TargetTableName;
		
		private bool _EnableBlockInserts;
		
		private string _CreatedByUserName;
		
		private System.DateTime _CreatedDateTime;
		
		private string _ModifiedByUserName;
		
		private System.DateTime _ModifiedDateTime;
		
		/// <summary>
		/// Holds the child indexes whose SnapshotDataSetUID equals this row's key, as declared on
		/// the SnapshotIndexes association below.
		/// </summary>
		private EntitySet<SnapshotIndex> _SnapshotIndexes;
		
		/// <summary>
		/// Holds the parent template. Its HasLoadedOrAssignedValue flag decides whether
		/// SnapshotTemplateUID may still be written directly.
		/// </summary>
		private EntityRef<SnapshotTemplate> _SnapshotTemplate;
		
		private EntityRef<SnapshotDataSource> _SnapshotDataSource;
		
		public SnapshotDataSet()
		{
			// The two callbacks run when an index is added to or removed from the set, and they
			// point that index back at this row or at null, so both ends of the link agree.
			this._SnapshotIndexes = new EntitySet<SnapshotIndex>(new Action<SnapshotIndex>(this.attach_SnapshotIndexes), new Action<SnapshotIndex>(this.detach_SnapshotIndexes));
			// Both references start with nothing loaded or assigned, so the Guid key setters
			// accept new values until a reference is loaded or assigned.
			this._SnapshotTemplate = default(EntityRef<SnapshotTemplate>);
			this._SnapshotDataSource = default(EntityRef<SnapshotDataSource>);
		}
		
		/// <summary>
		/// Primary key, and the value that child indexes carry in their SnapshotDataSetUID.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotDataSetUID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid SnapshotDataSetUID
		{
			get
			{
				return this._SnapshotDataSetUID;
			}
			set
			{
				// The inequality test means that writing the current value again raises no events
				// and changes nothing.
				if ((this._SnapshotDataSetUID != value))
				{
					this.SendPropertyChanging();
					this._SnapshotDataSetUID = value;
					this.SendPropertyChanged("SnapshotDataSetUID");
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
		
		/// <summary>
		/// NText values cannot be compared in a SQL Server WHERE clause, so UpdateCheck.Never
		/// leaves this column out of the optimistic-concurrency check on update.
		/// </summary>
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotDataSourceUID", DbType="UniqueIdentifier NOT NULL")]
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
					// Once the data source reference is loaded or assigned, writing a different
					// Guid here throws, because the key and the object would otherwise name
					// different rows; change the link through SnapshotDataSource instead. Writing
					// the same Guid fails the outer test and does nothing.
					if (this._SnapshotDataSource.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SnapshotDataSourceUID = value;
					this.SendPropertyChanged("SnapshotDataSourceUID");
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
					// Same guard as SnapshotDataSourceUID, tied to the template reference.
					if (this._SnapshotTemplate.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SnapshotTemplateUID = value;
					this.SendPropertyChanged("SnapshotTemplateUID");
				}
			}
		}
		
		/// <summary>
		/// Stored as NText and, like Description, left out of concurrency checks.
		/// </summary>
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
					this.SendPropertyChanging();
					this._SourceQueryString = value;
					this.SendPropertyChanged("SourceQueryString");
				}
			}
		}
		
		/// <summary>
		/// Stored as given; the setter accepts any int, including zero and negative values.
		/// </summary>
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
					this.SendPropertyChanging();
					this._SourceQueryTimeoutMinutes = value;
					this.SendPropertyChanged("SourceQueryTimeoutMinutes");
				}
			}
		}
		
		/// <summary>
		/// The 255-character limit belongs to the column; the setter stores any string it receives.
		/// </summary>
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
					this.SendPropertyChanging();
					this._TargetTableName = value;
					this.SendPropertyChanged("TargetTableName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EnableBlockInserts", DbType="Bit NOT NULL")]
		public bool EnableBlockInserts
		{
			get
			{
				return this._EnableBlockInserts;
			}
			set
			{
				if ((this._EnableBlockInserts != value))
				{
					this.SendPropertyChanging();
					this._EnableBlockInserts = value;
					this.SendPropertyChanged("EnableBlockInserts");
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
		/// One-to-many link: the indexes whose SnapshotDataSetUID equals this row's
		/// SnapshotDataSetUID.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotDataSet_SnapshotIndex", Storage="_SnapshotIndexes", ThisKey="SnapshotDataSetUID", OtherKey="SnapshotDataSetUID")]
		public EntitySet<SnapshotIndex> SnapshotIndexes
		{
			get
			{
				return this._SnapshotIndexes;
			}
			set
			{
				// Assign replaces the items in the existing EntitySet instead of swapping the
				// object, so the attach and detach callbacks still run for each item that is added
				// or removed.
				this._SnapshotIndexes.Assign(value);
			}
		}
		
		/// <summary>
		/// Foreign-key side of the template link. ThisKey is the local SnapshotTemplateUID column,
		/// which the setter below copies from the assigned template.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotTemplate_SnapshotDataSet", Storage="_SnapshotTemplate", ThisKey="SnapshotTemplateUID", OtherKey="SnapshotTemplateUID", IsForeignKey=true)]
		public SnapshotTemplate SnapshotTemplate
		{
			get
			{
				return this._SnapshotTemplate.Entity;
			}
			set
			{
				SnapshotTemplate previousValue = this._SnapshotTemplate.Entity;
				// Goes ahead when the template differs, or when nothing has been loaded or
				// assigned yet, so even a first assignment equal to the current value, such as
				// null, gets recorded as assigned.
				if (((previousValue != value) 
							|| (this._SnapshotTemplate.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before Remove, so if the old template's
						// collection calls back to unset this property, the setter finds null
						// already in place and returns.
						this._SnapshotTemplate.Entity = null;
						previousValue.SnapshotDataSets.Remove(this);
					}
					// Set before Add for the same reason: a callback that assigns this template
					// back sees no change.
					this._SnapshotTemplate.Entity = value;
					if ((value != null))
					{
						value.SnapshotDataSets.Add(this);
						// Copies the parent's key so the column matches the object. For example,
						// assigning a template whose SnapshotTemplateUID is G leaves both
						// SnapshotTemplate and SnapshotTemplateUID on G.
						this._SnapshotTemplateUID = value.SnapshotTemplateUID;
					}
					else
					{
						// With no template the key is reset to default(Guid).
						this._SnapshotTemplateUID = default(System.Guid);
					}
					this.SendPropertyChanged("SnapshotTemplate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotDataSource_SnapshotDataSet", Storage="_SnapshotDataSource", ThisKey="SnapshotDataSourceUID", OtherKey="SnapshotDataSourceUID", IsForeignKey=true)]
		public SnapshotDataSource SnapshotDataSource
		{
			get
			{
				return this._SnapshotDataSource.Entity;
			}
			set
			{
				SnapshotDataSource previousValue = this._SnapshotDataSource.Entity;
				if (((previousValue != value) 
							|| (this._SnapshotDataSource.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Removing this row from the old source's collection runs
						// SnapshotDataSource.detach_SnapshotDataSets, which sets this property to
						// null. The re-entered setter sees null replacing null on an assigned
						// reference and returns without acting.
						this._SnapshotDataSource.Entity = null;
						previousValue.SnapshotDataSets.Remove(this);
					}
					this._SnapshotDataSource.Entity = value;
					if ((value != null))
					{
						// Add runs attach_SnapshotDataSets, which assigns this property back to
						// value. The reference already holds value, so the re-entered setter does
						// nothing.
						value.SnapshotDataSets.Add(this);
						this._SnapshotDataSourceUID = value.SnapshotDataSourceUID;
					}
					else
					{
						this._SnapshotDataSourceUID = default(System.Guid);
					}
					this.SendPropertyChanged("SnapshotDataSource");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Called before a field changes, with no property name. Being virtual, a subclass can hook
		/// every change in one place.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Called after the field holds its new value. A new args object is built each time because
		/// it carries the property's name.
		/// </summary>
		protected virtual void SendPropertyChanged(string propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// Runs when an index is added to SnapshotIndexes. It signals a change on this row, then
		/// sets the index's SnapshotDataSet to this row so the child side matches.
		/// </summary>
		private void attach_SnapshotIndexes(SnapshotIndex entity)
		{
			this.SendPropertyChanging();
			entity.SnapshotDataSet = this;
		}
		
		/// <summary>
		/// Runs when an index is removed, and clears that index's SnapshotDataSet.
		/// </summary>
		private void detach_SnapshotIndexes(SnapshotIndex entity)
		{
			this.SendPropertyChanging();
			entity.SnapshotDataSet = null;
		}
	}
}
