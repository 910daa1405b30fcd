namespace Intel.DCA.DBAccessLayer.DbMainContext
{
	using Devart.Data.Linq;
	using Devart.Data.Linq.Mapping;
	using System.Data;
	using System;
	

	[global::Devart.Data.Linq.Mapping.TableAttribute(Name="\"main\".COUNTERS_DOUBLE_TIME_DATA")]
	public partial class COUNTERS_DOUBLE_TIME_DATA : ICOUNTERS_TIME_DATA<Nullable<double>>
	{
		
		private Nullable<double> _TIME_STAMP_IN_ELAPSED_TIME_IN_MS;
		
		private Nullable<System.DateTime> _MEASUREMENT_TIME;
		
		private Nullable<int> _ID_INPUT;
		
		private Nullable<double> _VALUE;
		
		private Nullable<long> _PRIVATE_DATA;
		
		private Nullable<long> _SESSION_ID = ((long)(208));
		
		public COUNTERS_DOUBLE_TIME_DATA()
		{
			OnCreated();
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_TIME_STAMP_IN_ELAPSED_TIME_IN_MS", DbType="DOUBLE", UpdateCheck=UpdateCheck.Never)]
		public Nullable<double> TIME_STAMP_IN_ELAPSED_TIME_IN_MS
		{
			get
			{
				return this._TIME_STAMP_IN_ELAPSED_TIME_IN_MS;
			}
			set
			{
				if ((this._TIME_STAMP_IN_ELAPSED_TIME_IN_MS != value))
				{
					this._TIME_STAMP_IN_ELAPSED_TIME_IN_MS = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_MEASUREMENT_TIME", DbType="DATETIME", UpdateCheck=UpdateCheck.Never)]
		public Nullable<System.DateTime> MEASUREMENT_TIME
		{
			get
			{
				return this._MEASUREMENT_TIME;
			}
			set
			{
				if ((this._MEASUREMENT_TIME != value))
				{
					this._MEASUREMENT_TIME = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_ID_INPUT", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> ID_INPUT
		{
			get
			{
				return this._ID_INPUT;
			}
			set
			{
				if ((this._ID_INPUT != value))
				{
					this._ID_INPUT = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_VALUE", DbType="DOUBLE", UpdateCheck=UpdateCheck.Never)]
		public Nullable<double> VALUE
		{
			get
			{
				return this._VALUE;
			}
			set
			{
				if ((this._VALUE != value))
				{
					this._VALUE = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_PRIVATE_DATA", DbType="BIGINT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<long> PRIVATE_DATA
		{
			get
			{
				return this._PRIVATE_DATA;
			}
			set
			{
				if ((this._PRIVATE_DATA != value))
				{
					this._PRIVATE_DATA = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_SESSION_ID", DbType="INTEGER", UpdateCheck=UpdateCheck.Never)]
		public Nullable<long> SESSION_ID
		{
			get
			{
				return this._SESSION_ID;
			}
			set
			{
				if ((this._SESSION_ID != value))
				{
					this._SESSION_ID = value;
				}
			}
		}

		partial void OnCreated();
	}
}
namespace Intel.DCA.DBAccessLayer.DbMainContext
{
	using Devart.Data.Linq;
	using Devart.Data.Linq.Mapping;
	using System.Data;
	using System;
	

	[global::Devart.Data.Linq.Mapping.TableAttribute(Name="\"main\".COUNTERS_LL_TIME_DATA")]
	public partial class COUNTERS_LL_TIME_DATA : ICOUNTERS_TIME_DATA<Nullable<long>>
	{
		
		private Nullable<double> _TIME_STAMP_IN_ELAPSED_TIME_IN_MS;
		
		private Nullable<System.DateTime> _MEASUREMENT_TIME;
		
		private Nullable<int> _ID_INPUT;
		
		private Nullable<long> _VALUE;
		
		private Nullable<long> _PRIVATE_DATA;

		private Nullable<long> _SESSION_ID = ((long)(208));
		
		public COUNTERS_LL_TIME_DATA()
		{
			OnCreated();
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_TIME_STAMP_IN_ELAPSED_TIME_IN_MS", DbType="DOUBLE", UpdateCheck=UpdateCheck.Never)]
		public Nullable<double> TIME_STAMP_IN_ELAPSED_TIME_IN_MS
		{
			get
			{
				return this._TIME_STAMP_IN_ELAPSED_TIME_IN_MS;
			}
			set
			{
				if ((this._TIME_STAMP_IN_ELAPSED_TIME_IN_MS != value))
				{
					this._TIME_STAMP_IN_ELAPSED_TIME_IN_MS = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_MEASUREMENT_TIME", DbType="DATETIME", UpdateCheck=UpdateCheck.Never)]
		public Nullable<System.DateTime> MEASUREMENT_TIME
		{
			get
			{
				return this._MEASUREMENT_TIME;
			}
			set
			{
				if ((this._MEASUREMENT_TIME != value))
				{
					this._MEASUREMENT_TIME = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_ID_INPUT", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> ID_INPUT
		{
			get
			{
				return this._ID_INPUT;
			}
			set
			{
				if ((this._ID_INPUT != value))
				{
					this._ID_INPUT = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_VALUE", DbType="BIGINT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<long> VALUE
		{
			get
			{
				return this._VALUE;
			}
			set
			{
				if ((this._VALUE != value))
				{
					this._VALUE = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_PRIVATE_DATA", DbType="BIGINT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<long> PRIVATE_DATA
		{
			get
			{
				return this._PRIVATE_DATA;
			}
			set
			{
				if ((this._PRIVATE_DATA != value))
				{
					this._PRIVATE_DATA = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_SESSION_ID", DbType="INTEGER", UpdateCheck=UpdateCheck.Never)]
		public Nullable<long> SESSION_ID
		{
			get
			{
				return this._SESSION_ID;
			}
			set
			{
				if ((this._SESSION_ID != value))
				{
					this._SESSION_ID = value;
				}
			}
		}
		partial void OnCreated();
	}
}
namespace Intel.DCA.DBAccessLayer.DbMainContext
{
	using Devart.Data.Linq;
	using Devart.Data.Linq.Mapping;
	using System.Data;
	using System;
	
	
	[global::Devart.Data.Linq.Mapping.TableAttribute(Name="\"main\".COUNTERS_STRING_TIME_DATA")]
	public partial class COUNTERS_STRING_TIME_DATA : ICOUNTERS_TIME_DATA<string>
	{
		
		private Nullable<double> _TIME_STAMP_IN_ELAPSED_TIME_IN_MS;
		
		private Nullable<System.DateTime> _MEASUREMENT_TIME;
		
		private Nullable<int> _ID_INPUT;
		
		private string _VALUE;
		
		private Nullable<long> _PRIVATE_DATA;

		private Nullable<long> _SESSION_ID = ((long)(208));
		
		public COUNTERS_STRING_TIME_DATA()
		{
			OnCreated();
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_TIME_STAMP_IN_ELAPSED_TIME_IN_MS", DbType="DOUBLE", UpdateCheck=UpdateCheck.Never)]
		public Nullable<double> TIME_STAMP_IN_ELAPSED_TIME_IN_MS
		{
			get
			{
				return this._TIME_STAMP_IN_ELAPSED_TIME_IN_MS;
			}
			set
			{
				if ((this._TIME_STAMP_IN_ELAPSED_TIME_IN_MS != value))
				{
					this._TIME_STAMP_IN_ELAPSED_TIME_IN_MS = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_MEASUREMENT_TIME", DbType="DATETIME", UpdateCheck=UpdateCheck.Never)]
		public Nullable<System.DateTime> MEASUREMENT_TIME
		{
			get
			{
				return this._MEASUREMENT_TIME;
			}
			set
			{
				if ((this._MEASUREMENT_TIME != value))
				{
					this._MEASUREMENT_TIME = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_ID_INPUT", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> ID_INPUT
		{
			get
			{
				return this._ID_INPUT;
			}
			set
			{
				if ((this._ID_INPUT != value))
				{
					this._ID_INPUT = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_VALUE", DbType="TEXT", UpdateCheck=UpdateCheck.Never)]
		public string VALUE
		{
			get
			{
				return this._VALUE;
			}
			set
			{
				if ((this._VALUE != value))
				{
					this._VALUE = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_PRIVATE_DATA", DbType="BIGINT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<long> PRIVATE_DATA
		{
			get
			{
				return this._PRIVATE_DATA;
			}
			set
			{
				if ((this._PRIVATE_DATA != value))
				{
					this._PRIVATE_DATA = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_SESSION_ID", DbType="INTEGER", UpdateCheck=UpdateCheck.Never)]
		public Nullable<long> SESSION_ID
		{
			get
			{
				return this._SESSION_ID;
			}
			set
			{
				if ((this._SESSION_ID != value))
				{
					this._SESSION_ID = value;
				}
			}
		}

		partial void OnCreated();
	}
}
namespace Intel.DCA.DBAccessLayer.DbMainContext
{
	using Devart.Data.Linq;
	using Devart.Data.Linq.Mapping;
	using System.Data;
	using System;

	[global::Devart.Data.Linq.Mapping.TableAttribute(Name="\"main\".DB_META_DATA")]
	public partial class DB_META_DATA
	{
		
		private string _KEY;
		
		private string _VALUE;

		private Nullable<long> _SESSION_ID = ((long)(208));
		
		public DB_META_DATA()
		{
			OnCreated();
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Name="\"KEY\"", Storage="_KEY", DbType="TEXT", UpdateCheck=UpdateCheck.Never)]
		public string KEY
		{
			get
			{
				return this._KEY;
			}
			set
			{
				if ((this._KEY != value))
				{
					this._KEY = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_VALUE", DbType="TEXT", UpdateCheck=UpdateCheck.Never)]
		public string VALUE
		{
			get
			{
				return this._VALUE;
			}
			set
			{
				if ((this._VALUE != value))
				{
					this._VALUE = value;
				}
			}
		}

		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage = "_SESSION_ID", DbType = "INTEGER", UpdateCheck = UpdateCheck.Never)]
		public Nullable<long> SESSION_ID
		{
			get
			{
				return this._SESSION_ID;
			}
			set
			{
				if ((this._SESSION_ID != value))
				{
					this._SESSION_ID = value;
				}
			}
		}

		partial void OnCreated();
	}
}
