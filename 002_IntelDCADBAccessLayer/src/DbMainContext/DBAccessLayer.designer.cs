#pragma warning disable 1591

namespace Intel.DCA.DBAccessLayer.DbMainContext
{
	using System.Data;
	using System.Configuration;
	using Devart.Data.Linq;
	using Devart.Data.Linq.Mapping;
	using System;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.ComponentModel;

	[global::Devart.Data.Linq.Mapping.ProviderAttribute(typeof(global::Devart.Data.SQLite.Linq.Provider.SQLiteDataProvider))]
	[global::Devart.Data.Linq.Mapping.DatabaseAttribute(Name="main")]
	public partial class DCADataContext : Devart.Data.Linq.DataContext
	{
		
		#region Extensibility Method Definitions
		partial void OnCreated();
		#endregion
		
		public DCADataContext() : 
				base(GetConnectionString("MainDataContextConnectionString"), mappingSource)
		{
			OnCreated();
		}
		
		public DCADataContext(global::Devart.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(GetConnectionString("MainDataContextConnectionString"), mappingSource)
		{
			OnCreated();
		}

        private static string GetConnectionString(string connectionStringName)
        {
            ConnectionStringSettings conSettings = System.Configuration.ConfigurationManager.ConnectionStrings[connectionStringName];
            if (conSettings == null)
            {
                throw new InvalidOperationException("Connection string \"" + connectionStringName + "\" could not be found in the configuration file.");
            }
            string connectionString = conSettings.ConnectionString;
            return connectionString;
        }
		
		public DCADataContext(string connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public DCADataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public DCADataContext(string connection, global::Devart.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public DCADataContext(System.Data.IDbConnection connection, global::Devart.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public Table<INPUT_LIBRARIES> INPUT_LIBRARIES
		{
			get
			{
				return this.GetTable<INPUT_LIBRARIES>();
			}
		}
		
		public Table<INPUTS> INPUTS
		{
			get
			{
				return this.GetTable<INPUTS>();
			}
		}
		
		public Table<COUNTERS_BLOB_TIME_DATA> COUNTERS_BLOB_TIME_DATA
		{
			get
			{
				return this.GetTable<COUNTERS_BLOB_TIME_DATA>();
			}
		}
		
		public Table<COUNTERS_DOUBLE_TIME_DATA> COUNTERS_DOUBLE_TIME_DATA
		{
			get
			{
				return this.GetTable<COUNTERS_DOUBLE_TIME_DATA>();
			}
		}
		
		public Table<COUNTERS_LL_TIME_DATA> COUNTERS_LL_TIME_DATA
		{
			get
			{
				return this.GetTable<COUNTERS_LL_TIME_DATA>();
			}
		}
		
		public Table<COUNTERS_STRING_TIME_DATA> COUNTERS_STRING_TIME_DATA
		{
			get
			{
				return this.GetTable<COUNTERS_STRING_TIME_DATA>();
			}
		}
		
		public Table<COUNTERS_ULL_TIME_DATA> COUNTERS_ULL_TIME_DATA
		{
			get
			{
				return this.GetTable<COUNTERS_ULL_TIME_DATA>();
			}
		}
		
		public Table<COUNTERS_UUID_TIME_DATA> COUNTERS_UUID_TIME_DATA
		{
			get
			{
				return this.GetTable<COUNTERS_UUID_TIME_DATA>();
			}
		}
	    
		public Table<DB_META_DATA> DB_META_DATA
		{
			get
			{
				return this.GetTable<DB_META_DATA>();
			}
		}
	    
	    public static CompiledQueryCache compiledQueryCache = CompiledQueryCache.RegisterDataContext(typeof(DCADataContext));
		private static Devart.Data.Linq.Mapping.MappingSource mappingSource = new Devart.Data.Linq.Mapping.AttributeMappingSource();
	}

	#region Entities 
	[Table(Name="\"main\".INPUT_LIBRARIES")]
	public partial class INPUT_LIBRARIES : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ID_INPUT_LIBRARY;
		private string _NAME;
		private string _FILE_NAME;
		private string _VERSION;
        private string _GUID;
		private System.Nullable<System.DateTime> _LOAD_TIME_UTC;
		private System.Nullable<System.DateTime> _UNLOAD_TIME_UTC;
		private System.Nullable<int> _DYNAMIC;

	    private long _SESSION_ID = 0;

		private EntitySet<INPUTS> _INPUTS;
		
		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnID_INPUT_LIBRARYChanging(int value);
		partial void OnID_INPUT_LIBRARYChanged();
		partial void OnNAMEChanging(string value);
		partial void OnNAMEChanged();
		partial void OnFILE_NAMEChanging(string value);
		partial void OnFILE_NAMEChanged();
		partial void OnVERSIONChanging(string value);
		partial void OnVERSIONChanged();
		partial void OnGUIDChanging(string value);
		partial void OnGUIDChanged();
		partial void OnLOAD_TIME_UTCChanging(System.Nullable<System.DateTime> value);
		partial void OnLOAD_TIME_UTCChanged();
		partial void OnUNLOAD_TIME_UTCChanging(System.Nullable<System.DateTime> value);
		partial void OnUNLOAD_TIME_UTCChanged();
		partial void OnDYNAMICChanging(System.Nullable<int> value);
		partial void OnDYNAMICChanged();
		partial void OnSESSION_IDChanging(long value);
		partial void OnSESSION_IDChanged();
		#endregion
		
    	public event PropertyChangingEventHandler PropertyChanging;

    	public event PropertyChangedEventHandler PropertyChanged;

		public INPUT_LIBRARIES()
		{
			this._INPUTS = new EntitySet<INPUTS>(new Action<INPUTS>(this.attach_INPUTS), new Action<INPUTS>(this.detach_INPUTS));
			OnCreated();
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_ID_INPUT_LIBRARY", CanBeNull=false, DbType="INT NOT NULL", IsPrimaryKey=true)]
		public int ID_INPUT_LIBRARY
		{
			get
			{
				return this._ID_INPUT_LIBRARY;
			}
			set
			{
				if ((this._ID_INPUT_LIBRARY != value))
				{
					this.OnID_INPUT_LIBRARYChanging(value);
					this.SendPropertyChanging();
					this._ID_INPUT_LIBRARY = value;
					this.SendPropertyChanged("ID_INPUT_LIBRARY");
					this.OnID_INPUT_LIBRARYChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_NAME", CanBeNull=false, DbType="TEXT NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public string NAME
		{
			get
			{
				return this._NAME;
			}
			set
			{
				if ((this._NAME != value))
				{
					this.OnNAMEChanging(value);
					this.SendPropertyChanging();
					this._NAME = value;
					this.SendPropertyChanged("NAME");
					this.OnNAMEChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_FILE_NAME", CanBeNull=false, DbType="TEXT NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public string FILE_NAME
		{
			get
			{
				return this._FILE_NAME;
			}
			set
			{
				if ((this._FILE_NAME != value))
				{
					this.OnFILE_NAMEChanging(value);
					this.SendPropertyChanging();
					this._FILE_NAME = value;
					this.SendPropertyChanged("FILE_NAME");
					this.OnFILE_NAMEChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_VERSION", CanBeNull=false, DbType="TEXT NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public string VERSION
		{
			get
			{
				return this._VERSION;
			}
			set
			{
				if ((this._VERSION != value))
				{
					this.OnVERSIONChanging(value);
					this.SendPropertyChanging();
					this._VERSION = value;
					this.SendPropertyChanged("VERSION");
					this.OnVERSIONChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_GUID", DbType="TEXT", UpdateCheck=UpdateCheck.Never)]
		public string GUID
		{
			get
			{
				return this._GUID;
			}
			set
			{
				if ((this._GUID != value))
				{
					this.OnGUIDChanging(value);
					this.SendPropertyChanging();
					this._GUID = value;
					this.SendPropertyChanged("GUID");
					this.OnGUIDChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_LOAD_TIME_UTC", DbType="DATETIME", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<System.DateTime> LOAD_TIME_UTC
		{
			get
			{
				return this._LOAD_TIME_UTC;
			}
			set
			{
				if ((this._LOAD_TIME_UTC != value))
				{
					this.OnLOAD_TIME_UTCChanging(value);
					this.SendPropertyChanging();
					this._LOAD_TIME_UTC = value;
					this.SendPropertyChanged("LOAD_TIME_UTC");
					this.OnLOAD_TIME_UTCChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_UNLOAD_TIME_UTC", DbType="DATETIME", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<System.DateTime> UNLOAD_TIME_UTC
		{
			get
			{
				return this._UNLOAD_TIME_UTC;
			}
			set
			{
				if ((this._UNLOAD_TIME_UTC != value))
				{
					this.OnUNLOAD_TIME_UTCChanging(value);
					this.SendPropertyChanging();
					this._UNLOAD_TIME_UTC = value;
					this.SendPropertyChanged("UNLOAD_TIME_UTC");
					this.OnUNLOAD_TIME_UTCChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_DYNAMIC", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> DYNAMIC
		{
			get
			{
				return this._DYNAMIC;
			}
			set
			{
                if ((this._DYNAMIC != value))
                {
                    this.OnDYNAMICChanging(value);
                    this.SendPropertyChanging();
                    this._DYNAMIC = value;
                    this.SendPropertyChanged("DYNAMIC");
                    this.OnDYNAMICChanged();
                }
            }
		}
		
	    [global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_SESSION_ID", CanBeNull=false, DbType="INTEGER NOT NULL", IsPrimaryKey=true)]
		public long SESSION_ID
		{
			get
			{
				return this._SESSION_ID;
			}
			set
			{
				if ((this._SESSION_ID != value))
				{
                    this.OnSESSION_IDChanging(value);
					this.SendPropertyChanging();
					this._SESSION_ID = value;
					this.SendPropertyChanged("SESSION_ID");
                    this.OnSESSION_IDChanged();
				}
			}
		}

		[global::Devart.Data.Linq.Mapping.AssociationAttribute(Name="INPUT_LIBRARIES_INPUTS", Storage="_INPUTS", ThisKey="ID_INPUT_LIBRARY,SESSION_ID", OtherKey="ID_INPUT_LIBRARY,SESSION_ID", DeleteRule="NO ACTION")]
		public EntitySet<INPUTS> INPUTS
		{
			get
			{
				return this._INPUTS;
			}
			set
			{
				this._INPUTS.Assign(value);
			}
		}
		
		protected virtual void SendPropertyChanging()
		{
            if ((this.PropertyChanging != null))
            {
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanging(String propertyName)
		{
            if ((this.PropertyChanging != null))
            {
				this.PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
            if ((this.PropertyChanged != null))
            {
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		private void attach_INPUTS(INPUTS entity)
		{
			this.SendPropertyChanging("INPUTS");
			entity.INPUT_LIBRARIES = this;
		}
		
		private void detach_INPUTS(INPUTS entity)
		{
			this.SendPropertyChanging("INPUTS");
			entity.INPUT_LIBRARIES = null;
		}
	}
	
	[global::Devart.Data.Linq.Mapping.TableAttribute(Name="\"main\".INPUTS")]
	public partial class INPUTS : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ID_INPUT;
		private System.Nullable<int> _ID_INPUT_LIBRARY;
		private System.Nullable<int> _ID_BLOB_INPUT;
		private System.Nullable<int> _INDEX_IN_BLOB;
		private string _INPUT_NAME;
		private string _INPUT_DESCRIPTION;
		private System.Nullable<long> _INPUT_TYPE;
        private string _GUID;

	    private long _SESSION_ID = 0;
		
		private EntityRef<INPUT_LIBRARIES> _INPUT_LIBRARIES;
		
		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnID_INPUTChanging(int value);
		partial void OnID_INPUTChanged();
		partial void OnID_INPUT_LIBRARYChanging(System.Nullable<int> value);
		partial void OnID_INPUT_LIBRARYChanged();
		partial void OnID_BLOB_INPUTChanging(System.Nullable<int> value);
		partial void OnID_BLOB_INPUTChanged();
		partial void OnINDEX_IN_BLOBChanging(System.Nullable<int> value);
		partial void OnINDEX_IN_BLOBChanged();
		partial void OnINPUT_NAMEChanging(string value);
		partial void OnINPUT_NAMEChanged();
		partial void OnINPUT_DESCRIPTIONChanging(string value);
		partial void OnINPUT_DESCRIPTIONChanged();
		partial void OnINPUT_TYPEChanging(System.Nullable<long> value);
		partial void OnINPUT_TYPEChanged();
		partial void OnGUIDChanging(string value);
		partial void OnGUIDChanged();
		partial void OnSESSION_IDChanging(long value);
		partial void OnSESSION_IDChanged();
		#endregion
		
    	public event PropertyChangingEventHandler PropertyChanging;

    	public event PropertyChangedEventHandler PropertyChanged;

		public INPUTS()
		{
			this._INPUT_LIBRARIES = default(EntityRef<INPUT_LIBRARIES>);
			OnCreated();
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_ID_INPUT", CanBeNull=false, DbType="INT NOT NULL", IsPrimaryKey=true)]
		public int ID_INPUT
		{
			get
			{
				return this._ID_INPUT;
			}
			set
			{
				if ((this._ID_INPUT != value))
				{
					this.OnID_INPUTChanging(value);
					this.SendPropertyChanging();
					this._ID_INPUT = value;
					this.SendPropertyChanged("ID_INPUT");
					this.OnID_INPUTChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_ID_INPUT_LIBRARY", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> ID_INPUT_LIBRARY
		{
			get
			{
				return this._ID_INPUT_LIBRARY;
			}
			set
			{
				if ((this._ID_INPUT_LIBRARY != value))
				{
					if (this._INPUT_LIBRARIES.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnID_INPUT_LIBRARYChanging(value);
					this.SendPropertyChanging();
					this._ID_INPUT_LIBRARY = value;
					this.SendPropertyChanged("ID_INPUT_LIBRARY");
					this.OnID_INPUT_LIBRARYChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_ID_BLOB_INPUT", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> ID_BLOB_INPUT
		{
			get
			{
				return this._ID_BLOB_INPUT;
			}
			set
			{
				if ((this._ID_BLOB_INPUT != value))
				{
					this.OnID_BLOB_INPUTChanging(value);
					this.SendPropertyChanging();
					this._ID_BLOB_INPUT = value;
					this.SendPropertyChanged("ID_BLOB_INPUT");
					this.OnID_BLOB_INPUTChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_INDEX_IN_BLOB", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> INDEX_IN_BLOB
		{
			get
			{
				return this._INDEX_IN_BLOB;
			}
			set
			{
				if ((this._INDEX_IN_BLOB != value))
				{
					this.OnINDEX_IN_BLOBChanging(value);
					this.SendPropertyChanging();
					this._INDEX_IN_BLOB = value;
					this.SendPropertyChanged("INDEX_IN_BLOB");
					this.OnINDEX_IN_BLOBChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_INPUT_NAME", CanBeNull=false, DbType="TEXT NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public string INPUT_NAME
		{
			get
			{
				return this._INPUT_NAME;
			}
			set
			{
				if ((this._INPUT_NAME != value))
				{
					this.OnINPUT_NAMEChanging(value);
					this.SendPropertyChanging();
					this._INPUT_NAME = value;
					this.SendPropertyChanged("INPUT_NAME");
					this.OnINPUT_NAMEChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_INPUT_DESCRIPTION", DbType="TEXT", UpdateCheck=UpdateCheck.Never)]
		public string INPUT_DESCRIPTION
		{
			get
			{
				return this._INPUT_DESCRIPTION;
			}
			set
			{
				if ((this._INPUT_DESCRIPTION != value))
				{
					this.OnINPUT_DESCRIPTIONChanging(value);
					this.SendPropertyChanging();
					this._INPUT_DESCRIPTION = value;
					this.SendPropertyChanged("INPUT_DESCRIPTION");
					this.OnINPUT_DESCRIPTIONChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_INPUT_TYPE", DbType="INTEGER", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<long> INPUT_TYPE
		{
			get
			{
				return this._INPUT_TYPE;
			}
			set
			{
				if ((this._INPUT_TYPE != value))
				{
					this.OnINPUT_TYPEChanging(value);
					this.SendPropertyChanging();
					this._INPUT_TYPE = value;
					this.SendPropertyChanged("INPUT_TYPE");
					this.OnINPUT_TYPEChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_GUID", DbType="TEXT", UpdateCheck=UpdateCheck.Never)]
		public string GUID
		{
			get
			{
				return this._GUID;
			}
			set
			{
				if ((this._GUID != value))
				{
					this.OnGUIDChanging(value);
					this.SendPropertyChanging();
					this._GUID = value;
					this.SendPropertyChanged("GUID");
					this.OnGUIDChanged();
				}
			}
		}
		
	    [global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_SESSION_ID", CanBeNull=false, DbType="INTEGER NOT NULL", IsPrimaryKey=true)]
		public long SESSION_ID
		{
			get
			{
				return this._SESSION_ID;
			}
			set
			{
				if ((this._SESSION_ID != value))
				{
					if (this._INPUT_LIBRARIES.HasLoadedOrAssignedValue)
					{
						throw new ForeignKeyReferenceAlreadyHasValueException();
					}
                    this.OnSESSION_IDChanging(value);
					this.SendPropertyChanging();
					this._SESSION_ID = value;
					this.SendPropertyChanged("SESSION_ID");
                    this.OnSESSION_IDChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.AssociationAttribute(Name="INPUT_LIBRARIES_INPUTS", Storage="_INPUT_LIBRARIES", ThisKey="ID_INPUT_LIBRARY,SESSION_ID", OtherKey="ID_INPUT_LIBRARY,SESSION_ID", IsForeignKey=true)]
		public INPUT_LIBRARIES INPUT_LIBRARIES
		{
			get
			{
				return this._INPUT_LIBRARIES.Entity;
			}
			set
			{
				INPUT_LIBRARIES previousValue = this._INPUT_LIBRARIES.Entity;
				if (((previousValue != value) 
							|| (this._INPUT_LIBRARIES.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._INPUT_LIBRARIES.Entity = null;
						previousValue.INPUTS.Remove(this);
					}
					this._INPUT_LIBRARIES.Entity = value;
					if ((value != null))
					{
						this._ID_INPUT_LIBRARY = value.ID_INPUT_LIBRARY;
						this._SESSION_ID = value.SESSION_ID;
						value.INPUTS.Add(this);
					}
					else
					{
						this._ID_INPUT_LIBRARY = default(Nullable<int>);
						this._SESSION_ID = 0;
					}
					this.SendPropertyChanged("INPUT_LIBRARIES");
				}
			}
		}
		
		protected virtual void SendPropertyChanging()
		{
            if ((this.PropertyChanging != null))
            {
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanging(String propertyName)
		{
            if ((this.PropertyChanging != null))
            {
				this.PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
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
	
	[global::Devart.Data.Linq.Mapping.TableAttribute(Name="\"main\".COUNTERS_BLOB_TIME_DATA")]
	public partial class COUNTERS_BLOB_TIME_DATA : ICOUNTERS_TIME_DATA<byte[]>
	{
		
		private System.Nullable<double> _TIME_STAMP_IN_ELAPSED_TIME_IN_MS;
		
		private System.Nullable<System.DateTime> _MEASUREMENT_TIME;
		
		private System.Nullable<int> _ID_INPUT;
		
		private byte[] _VALUE;
		
		private System.Nullable<long> _PRIVATE_DATA;

        private System.Nullable<long> _SESSION_ID  = 208;
		
		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnTIME_STAMP_IN_ELAPSED_TIME_IN_MSChanging(System.Nullable<double> value);
		partial void OnTIME_STAMP_IN_ELAPSED_TIME_IN_MSChanged();
		partial void OnMEASUREMENT_TIMEChanging(System.Nullable<System.DateTime> value);
		partial void OnMEASUREMENT_TIMEChanged();
		partial void OnID_INPUTChanging(System.Nullable<int> value);
		partial void OnID_INPUTChanged();
		partial void OnVALUEChanging(byte[] value);
		partial void OnVALUEChanged();
		partial void OnPRIVATE_DATAChanging(System.Nullable<long> value);
		partial void OnPRIVATE_DATAChanged();
		partial void OnSESSION_IDChanging(System.Nullable<long> value);
		partial void OnSESSION_IDChanged();
		#endregion
        
		public COUNTERS_BLOB_TIME_DATA()
		{
			OnCreated();
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_TIME_STAMP_IN_ELAPSED_TIME_IN_MS", DbType="DOUBLE", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<double> TIME_STAMP_IN_ELAPSED_TIME_IN_MS
		{
			get
			{
				return this._TIME_STAMP_IN_ELAPSED_TIME_IN_MS;
			}
			set
			{
				if ((this._TIME_STAMP_IN_ELAPSED_TIME_IN_MS != value))
				{
					this.OnTIME_STAMP_IN_ELAPSED_TIME_IN_MSChanging(value);
					this._TIME_STAMP_IN_ELAPSED_TIME_IN_MS = value;
					this.OnTIME_STAMP_IN_ELAPSED_TIME_IN_MSChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_MEASUREMENT_TIME", DbType="DATETIME", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<System.DateTime> MEASUREMENT_TIME
		{
			get
			{
				return this._MEASUREMENT_TIME;
			}
			set
			{
				if ((this._MEASUREMENT_TIME != value))
				{
					this.OnMEASUREMENT_TIMEChanging(value);
					this._MEASUREMENT_TIME = value;
					this.OnMEASUREMENT_TIMEChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_ID_INPUT", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> ID_INPUT
		{
			get
			{
				return this._ID_INPUT;
			}
			set
			{
				if ((this._ID_INPUT != value))
				{
					this.OnID_INPUTChanging(value);
					this._ID_INPUT = value;
					this.OnID_INPUTChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_VALUE", DbType="BLOB", UpdateCheck=UpdateCheck.Never)]
		public byte[] VALUE
		{
			get
			{
				return this._VALUE;
			}
			set
			{
				if ((this._VALUE != value))
				{
					this.OnVALUEChanging(value);
					this._VALUE = value;
					this.OnVALUEChanged();
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_PRIVATE_DATA", DbType="BIGINT", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<long> PRIVATE_DATA
		{
			get
			{
				return this._PRIVATE_DATA;
			}
			set
			{
				if ((this._PRIVATE_DATA != value))
				{
					this.OnPRIVATE_DATAChanging(value);
					this._PRIVATE_DATA = value;
					this.OnPRIVATE_DATAChanged();
				}
			}
		}

        [global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_SESSION_ID", DbType="INTEGER", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<long> SESSION_ID
		{
			get
			{
				return this._SESSION_ID;
			}
			set
			{
				if ((this._SESSION_ID != value))
				{
					this.OnSESSION_IDChanging(value);
					this._SESSION_ID = value;
					this.OnSESSION_IDChanged();
				}
			}
		}
	}
	#endregion
}
#pragma warning restore 1591
