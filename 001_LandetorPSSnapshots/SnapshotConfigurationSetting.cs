#pragma warning disable 1591

namespace Landetor.PS.Snapshots
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SnapshotConfigurationSetting")]
	public class SnapshotConfigurationSetting : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// A single shared instance with an empty property name serves every PropertyChanging
		/// event, because the changing notification here never names the property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _SnapshotConfigurationSettingUID;
		
		private decimal _ConfigurationDBVersion;
		
		private int _DaysToKeepLogEntries;

		public SnapshotConfigurationSetting()
		{
		}
		
		/// <summary>
		/// Primary key, which LINQ to SQL uses for identity tracking and to find the row on update
		/// or delete.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotConfigurationSettingUID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid SnapshotConfigurationSettingUID
		{
			get
			{
				return this._SnapshotConfigurationSettingUID;
			}
			set
			{
				// Assigning the current value raises no events, so it does not mark the entity as
				// changed.
				if ((this._SnapshotConfigurationSettingUID != value))
				{
					this.SendPropertyChanging();
					this._SnapshotConfigurationSettingUID = value;
					this.SendPropertyChanged("SnapshotConfigurationSettingUID");
				}
			}
		}
		
		/// <summary>
		/// Decimal(24,6) keeps six decimal places, so a version such as 1.5 is stored as 1.500000.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ConfigurationDBVersion", DbType="Decimal(24,6) NOT NULL")]
		public decimal ConfigurationDBVersion
		{
			get
			{
				return this._ConfigurationDBVersion;
			}
			set
			{
				if ((this._ConfigurationDBVersion != value))
				{
					this.SendPropertyChanging();
					this._ConfigurationDBVersion = value;
					this.SendPropertyChanged("ConfigurationDBVersion");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DaysToKeepLogEntries", DbType="Int NOT NULL")]
		public int DaysToKeepLogEntries
		{
			get
			{
				return this._DaysToKeepLogEntries;
			}
			set
			{
				if ((this._DaysToKeepLogEntries != value))
				{
					this.SendPropertyChanging();
					this._DaysToKeepLogEntries = value;
					this.SendPropertyChanged("DaysToKeepLogEntries");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised before the field is overwritten so a tracker can capture the original value
		/// first.
		/// </summary>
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
}
#pragma warning restore 1591
