/*
 * Maps dbo.SnapshotEntity, a table with an integer primary key and a name of up to 255 characters
 * and no links to other tables; setters raise PropertyChanging before a real change and
 * PropertyChanged after it.
 */
namespace Landetor.PS.Snapshots {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SnapshotEntity")]
	public class SnapshotEntity : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _SnapshotEntity1;
		
		private string _Name;
		
		public SnapshotEntity()
		{
		}
		
		/// <summary>
		/// The column is named SnapshotEntity, but C# forbids a member with its class's name, so
		/// the property is SnapshotEntity1 and Name= maps it back to the column.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="SnapshotEntity", Storage="_SnapshotEntity1", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int SnapshotEntity1
		{
			get
			{
				return this._SnapshotEntity1;
			}
			set
			{
				// Writing the current value again raises no events.
				if ((this._SnapshotEntity1 != value))
				{
					this.SendPropertyChanging();
					this._SnapshotEntity1 = value;
					this.SendPropertyChanged("SnapshotEntity1");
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
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Uses the shared empty-name args, so listeners learn only that something is about to
		/// change.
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
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
