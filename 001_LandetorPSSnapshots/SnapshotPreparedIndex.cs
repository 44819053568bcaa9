/*
 * Maps one row of dbo.SnapshotPreparedIndex to an object that raises PropertyChanging before and
 * PropertyChanged after each real value change, so a change tracker or bound UI can follow edits.
 * Each scalar setter runs in the same order: skip when the value is equal, call the On…Changing
 * hook, raise PropertyChanging, write the field, raise PropertyChanged, then call the On…Changed
 * hook. The owning SnapshotPreparedDataSet is held in an EntityRef and kept in step with the
 * SnapshotPreparedDataSetUID key. Assigning the reference rewrites the key, and once a reference
 * is loaded or assigned the key can no longer be set directly.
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

	[Table(Name="dbo.SnapshotPreparedIndex")]
	public partial class SnapshotPreparedIndex : INotifyPropertyChanging, INotifyPropertyChanged
	{

		private System.Guid _SnapshotPreparedIndexUID;

		private System.Guid _SnapshotPreparedDataSetUID;

		private string _Name;

		private bool _Type;

		private bool _IsUnique;

		private string _FieldNames;

		/// <summary>
		/// Holds the parent data set, loaded on first use. Its HasLoadedOrAssignedValue flag
		/// decides whether the raw key may still be changed.
		/// </summary>
		private EntityRef<SnapshotPreparedDataSet> _SnapshotPreparedDataSet;

		public SnapshotPreparedIndex()
		{

			this._SnapshotPreparedDataSet = default(EntityRef<SnapshotPreparedDataSet>);

			// Runs last, so an implemented OnCreated hook sees the reference field already
			// initialized.
			OnCreated();

		}

		[Column(Storage="_SnapshotPreparedIndexUID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid SnapshotPreparedIndexUID
		{

			get
			{

				return this._SnapshotPreparedIndexUID;

			}
			set
			{

				// Because of this equality guard, assigning the same key raises no events and
				// calls no hooks.
				if ((this._SnapshotPreparedIndexUID != value))
				{

					this.OnSnapshotPreparedIndexUIDChanging(value);

					this.SendPropertyChanging();

					this._SnapshotPreparedIndexUID = value;

					this.SendPropertyChanged("SnapshotPreparedIndexUID");

					this.OnSnapshotPreparedIndexUIDChanged();

				}
			}
		}

		[Column(Storage="_SnapshotPreparedDataSetUID", DbType="UniqueIdentifier NOT NULL")]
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

					// Once the parent entity is loaded or assigned, changing only the key would
					// leave key and reference disagreeing, so the LINQ to SQL exception is thrown
					// instead. Change the association through SnapshotPreparedDataSet.
					if (this._SnapshotPreparedDataSet.HasLoadedOrAssignedValue)
					{

						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();

					}

					this.OnSnapshotPreparedDataSetUIDChanging(value);

					this.SendPropertyChanging();

					this._SnapshotPreparedDataSetUID = value;

					this.SendPropertyChanged("SnapshotPreparedDataSetUID");

					this.OnSnapshotPreparedDataSetUIDChanged();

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

		[Column(Storage="_Type", DbType="Bit NOT NULL")]
		public bool Type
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

		[Column(Storage="_IsUnique", DbType="Bit NOT NULL")]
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

		[Column(Storage="_FieldNames", DbType="VarChar(2048) NOT NULL", CanBeNull=false)]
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

		[System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotPreparedDataSet_SnapshotPreparedIndex", Storage="_SnapshotPreparedDataSet", ThisKey="SnapshotPreparedDataSetUID", OtherKey="SnapshotPreparedDataSetUID", IsForeignKey=true)]
		public SnapshotPreparedDataSet SnapshotPreparedDataSet
		{

			get
			{

				return this._SnapshotPreparedDataSet.Entity;

			}
			set
			{

				SnapshotPreparedDataSet previousValue = this._SnapshotPreparedDataSet.Entity;

				// The second test lets an assignment of the same entity, or of null, go through
				// while nothing was loaded yet, so the reference still becomes marked as assigned.
				if (((previousValue != value) || (this._SnapshotPreparedDataSet.HasLoadedOrAssignedValue == false)))
				{

					this.SendPropertyChanging();

					if ((previousValue != null))
					{

						// The reference is cleared before Remove. If the removal calls back into
						// this setter with null, the setter then sees no change on a loaded
						// reference and returns at once.
						this._SnapshotPreparedDataSet.Entity = null;

						previousValue.SnapshotPreparedIndexes.Remove(this);

					}

					this._SnapshotPreparedDataSet.Entity = value;

					if ((value != null))
					{

						value.SnapshotPreparedIndexes.Add(this);

						// The key field is written directly because the public key setter would
						// throw now that the reference holds a value.
						this._SnapshotPreparedDataSetUID = value.SnapshotPreparedDataSetUID;

					}

					else
					{

						// Clearing the parent also resets the key to the default Guid, so key and
						// reference stay in agreement.
						this._SnapshotPreparedDataSetUID = default(System.Guid);

					}

					this.SendPropertyChanged("SnapshotPreparedDataSet");

				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{

			if ((this.PropertyChanging != null))
			{

				// One shared args instance with an empty property name is reused for every change,
				// which marks the whole object as changing rather than one property.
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

		#region Extensibility Method Definitions
        static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		partial void OnCreated();
		partial void OnSnapshotPreparedIndexUIDChanging(System.Guid value);
		partial void OnSnapshotPreparedIndexUIDChanged();
		partial void OnSnapshotPreparedDataSetUIDChanging(System.Guid value);
		partial void OnSnapshotPreparedDataSetUIDChanged();
		partial void OnNameChanging(string value);
		partial void OnNameChanged();
		partial void OnTypeChanging(bool value);
		partial void OnTypeChanged();
		partial void OnIsUniqueChanging(bool value);
		partial void OnIsUniqueChanged();
		partial void OnFieldNamesChanging(string value);
		partial void OnFieldNamesChanged();
		#endregion

	}

}
