/*
 * Maps a dbo.SnapshotSchedule row to an object. The row holds a name, description, next run time,
 * frequency settings, an enabled flag and created/modified audit fields, and the object also
 * exposes the SnapshotTemplate rows that point at the schedule. Scalar setters follow one pattern:
 * no-op on equal values, then the On…Changing hook, PropertyChanging, field write, PropertyChanged
 * and the On…Changed hook. The templates live in an EntitySet whose add and remove callbacks set
 * or clear each template's SnapshotSchedule reference, so adding a template here and pointing the
 * template at this schedule end in the same state. Only the schedule's own key is stored here; the
 * templates carry the key that links them.
 */
namespace Landetor.PS.Snapshots
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[Table(Name="dbo.SnapshotSchedule")]
	public partial class SnapshotSchedule : INotifyPropertyChanging, INotifyPropertyChanged
	{

		private System.Guid _SnapshotScheduleUID;

		private string _Name;

		private string _Description;

		private System.DateTime _NextRunDateTime;

		private int _FrequencyUnit;

		private int _FrequencyValue;

		private bool _Enabled;

		private string _CreatedByUserName;

		private System.DateTime _CreatedDateTime;

		private string _ModifiedByUserName;

		private System.DateTime _ModifiedDateTime;

		/// <summary>
		/// Child collection for the one-to-many link. It is created in the constructor and refilled
		/// through Assign rather than replaced.
		/// </summary>
		private EntitySet<SnapshotTemplate> _SnapshotTemplates;

		public SnapshotSchedule()
		{

			// The attach and detach callbacks are bound here, so every Add or Remove on the set
			// updates the template's back-reference.
			this._SnapshotTemplates = new EntitySet<SnapshotTemplate>(new Action<SnapshotTemplate>(this.attach_SnapshotTemplates), new Action<SnapshotTemplate>(this.detach_SnapshotTemplates));

			OnCreated();

		}

		[Column(Storage="_SnapshotScheduleUID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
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

					// The Changing hook runs before any event or write, so a hook that throws
					// leaves the field and listeners untouched.
					this.OnSnapshotScheduleUIDChanging(value);

					this.SendPropertyChanging();

					this._SnapshotScheduleUID = value;

					this.SendPropertyChanged("SnapshotScheduleUID");

					this.OnSnapshotScheduleUIDChanged();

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
		/// UpdateCheck.Never keeps this NText column out of optimistic concurrency checks, so a
		/// concurrent edit to Description alone does not raise an update conflict.
		/// </summary>
		[Column(Storage="_Description", DbType="NText", UpdateCheck=UpdateCheck.Never)]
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

		/// <summary>
		/// SQL DateTime accepts only dates from the year 1753 onward, so this must be set before
		/// saving; an unset DateTime holds year 1.
		/// </summary>
		[Column(Storage="_NextRunDateTime", DbType="DateTime NOT NULL")]
		public System.DateTime NextRunDateTime
		{

			get
			{

				return this._NextRunDateTime;

			}
			set
			{

				if ((this._NextRunDateTime != value))
				{

					this.OnNextRunDateTimeChanging(value);

					this.SendPropertyChanging();

					this._NextRunDateTime = value;

					this.SendPropertyChanged("NextRunDateTime");

					this.OnNextRunDateTimeChanged();

				}
			}
		}

		[Column(Storage="_FrequencyUnit", DbType="Int NOT NULL")]
		public int FrequencyUnit
		{

			get
			{

				return this._FrequencyUnit;

			}
			set
			{

				if ((this._FrequencyUnit != value))
				{

					this.OnFrequencyUnitChanging(value);

					this.SendPropertyChanging();

					this._FrequencyUnit = value;

					this.SendPropertyChanged("FrequencyUnit");

					this.OnFrequencyUnitChanged();

				}
			}
		}

		[Column(Storage="_FrequencyValue", DbType="Int NOT NULL")]
		public int FrequencyValue
		{

			get
			{

				return this._FrequencyValue;

			}
			set
			{

				if ((this._FrequencyValue != value))
				{

					this.OnFrequencyValueChanging(value);

					this.SendPropertyChanging();

					this._FrequencyValue = value;

					this.SendPropertyChanged("FrequencyValue");

					this.OnFrequencyValueChanged();

				}
			}
		}

		[Column(Storage="_Enabled", DbType="Bit NOT NULL")]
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

		[System.Data.Linq.Mapping.AssociationAttribute(Name="SnapshotSchedule_SnapshotTemplate", Storage="_SnapshotTemplates", ThisKey="SnapshotScheduleUID", OtherKey="SnapshotScheduleUID")]
		public EntitySet<SnapshotTemplate> SnapshotTemplates
		{

			get
			{

				return this._SnapshotTemplates;

			}
			set
			{

				// Assign refills the existing set instead of swapping the set object, so the
				// callbacks wired in the constructor stay attached.
				this._SnapshotTemplates.Assign(value);

			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{

			if ((this.PropertyChanging != null))
			{

				// Reuses one shared args object with an empty property name, which signals that
				// the object as a whole is about to change.
				this.PropertyChanging(this, emptyChangingEventArgs);

			}
		}

		protected virtual void SendPropertyChanged(String propertyName)
		{

			if ((this.PropertyChanged != null))
			{

				// A new args object is built on each call because each one carries the changed
				// property's name.
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

			}
		}

		/// <summary>
		/// Runs when a template is added to SnapshotTemplates. It first raises PropertyChanging on
		/// the schedule to flag it as changing, then points the template's SnapshotSchedule
		/// reference back here.
		/// </summary>
		private void attach_SnapshotTemplates(SnapshotTemplate entity)
		{

			this.SendPropertyChanging();

			entity.SnapshotSchedule = this;

		}

		/// <summary>
		/// Runs when a template is removed. It sets the template's SnapshotSchedule reference to
		/// null so it no longer names this schedule.
		/// </summary>
		private void detach_SnapshotTemplates(SnapshotTemplate entity)
		{

			this.SendPropertyChanging();

			entity.SnapshotSchedule = null;

		}

		#region Extensibility Method Definitions
        /// <summary>
        /// Static and shared by all instances; the empty name lets every setter reuse this one
        /// object.
        /// </summary>
        static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		/// <summary>
		/// These partial hooks are optional extension points. Any hook left without a body is
		/// removed along with its calls and the evaluation of their arguments.
		/// </summary>
		partial void OnCreated();
		partial void OnSnapshotScheduleUIDChanging(System.Guid value);
		partial void OnSnapshotScheduleUIDChanged();
		partial void OnNameChanging(string value);
		partial void OnNameChanged();
		partial void OnDescriptionChanging(string value);
		partial void OnDescriptionChanged();
		partial void OnNextRunDateTimeChanging(System.DateTime value);
		partial void OnNextRunDateTimeChanged();
		partial void OnFrequencyUnitChanging(int value);
		partial void OnFrequencyUnitChanged();
		partial void OnFrequencyValueChanging(int value);
		partial void OnFrequencyValueChanged();
		partial void OnEnabledChanging(bool value);
		partial void OnEnabledChanged();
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
