/*
 * Maps dbo.SnapshotErrorMessage: rows keyed by a Guid that pair a SQL constraint name with a
 * message text of up to 1024 characters. The class has no associations. Each setter raises
 * PropertyChanging before a real change and PropertyChanged after it, so a listener can track
 * edits.
 */
namespace Landetor.PS.Snapshots {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SnapshotErrorMessage")]
	public class SnapshotErrorMessage : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _SnapshotErrorMessageUID;
		
		private string _SQLConstraintName;
		
		private string _UserFriendlyErrorMessage;
		
		public SnapshotErrorMessage()
		{
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SnapshotErrorMessageUID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid SnapshotErrorMessageUID
		{
			get
			{
				return this._SnapshotErrorMessageUID;
			}
			set
			{
				if ((this._SnapshotErrorMessageUID != value))
				{
					this.SendPropertyChanging();
					this._SnapshotErrorMessageUID = value;
					this.SendPropertyChanged("SnapshotErrorMessageUID");
				}
			}
		}
		
		/// <summary>
		/// Stored as a string of up to 255 characters. Nothing here matches it against real
		/// constraints; the class only stores the pairing.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SQLConstraintName", DbType="VarChar(255) NOT NULL", CanBeNull=false)]
		public string SQLConstraintName
		{
			get
			{
				return this._SQLConstraintName;
			}
			set
			{
				// String inequality compares by value, so assigning equal text again raises no
				// events.
				if ((this._SQLConstraintName != value))
				{
					this.SendPropertyChanging();
					this._SQLConstraintName = value;
					this.SendPropertyChanged("SQLConstraintName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserFriendlyErrorMessage", DbType="VarChar(1024) NOT NULL", CanBeNull=false)]
		public string UserFriendlyErrorMessage
		{
			get
			{
				return this._UserFriendlyErrorMessage;
			}
			set
			{
				if ((this._UserFriendlyErrorMessage != value))
				{
					this.SendPropertyChanging();
					this._UserFriendlyErrorMessage = value;
					this.SendPropertyChanged("UserFriendlyErrorMessage");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Passes the one shared empty-name args object, so listeners learn only that some property
		/// is about to change.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(string propertyName)
		{
			// Unlike the changing event, this one carries the property's name.
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
