/*
 * Maps one row of the main.COUNTERS_ULL_TIME_DATA table to an object for Devart LinqConnect, with
 * each private field backing one nullable column property. The Storage setting on each
 * ColumnAttribute lets the mapper fill the field directly when materializing rows, so reads from
 * the database bypass the setters. Callers fill the properties and pass the object to a data
 * context. No column takes part in update conflict checks, because every column is marked
 * UpdateCheck.Never.
 */
using System;
using Devart.Data.Linq.Mapping;
namespace Intel.DCA.DBAccessLayer.DbMainContext
{
	/// <summary>
	/// Data table with time correlated counter's values of ULL type
	/// Mapped Table Name is main.COUNTERS_ULL_TIME_DATA
	/// </summary>
	[global::Devart.Data.Linq.Mapping.TableAttribute(Name="\"main\".COUNTERS_ULL_TIME_DATA")]
	public class COUNTERS_ULL_TIME_DATA : Intel.DCA.DBAccessLayer.DbMainContext.ICOUNTERS_TIME_DATA<System.Nullable<long>>
	{
		/// <summary>
		/// Held as a DOUBLE column, so fractional milliseconds such as 12.5 are kept rather than
		/// rounded.
		/// </summary>
		private System.Nullable<double> _TIME_STAMP_IN_ELAPSED_TIME_IN_MS;

		private System.Nullable<System.DateTime> _MEASUREMENT_TIME;

		private System.Nullable<int> _ID_INPUT;

		private System.Nullable<long> _VALUE;

		private System.Nullable<long> _PRIVATE_DATA;

		/// <summary>
		/// A new instance starts with SESSION_ID 208, so a row inserted without setting it is
		/// written with that value.
		/// </summary>
		private long? _SESSION_ID = 208;
		

		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_TIME_STAMP_IN_ELAPSED_TIME_IN_MS", DbType="DOUBLE", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<double> TIME_STAMP_IN_ELAPSED_TIME_IN_MS
		{
			get
			{
				return this._TIME_STAMP_IN_ELAPSED_TIME_IN_MS;
			}
			set
			{
				// The comparison is lifted over Nullable: null against null counts as equal and
				// skips the write, while null against 12.5 counts as different and stores the new
				// value.
				if ((this._TIME_STAMP_IN_ELAPSED_TIME_IN_MS != value))
				{
					this._TIME_STAMP_IN_ELAPSED_TIME_IN_MS = value;
				}
			}
		}
		
		/// <summary>
		/// Trace time stamp
		/// </summary>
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
					this._MEASUREMENT_TIME = value;
				}
			}
		}
		
		/// <summary>
		/// Id of related counter from table INPUT    
		/// </summary>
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
					this._ID_INPUT = value;
				}
			}
		}
		
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage="_VALUE", DbType="BIGINT", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<long> VALUE
		{
			get
			{
				return this._VALUE;
			}
			set
			{
				// VALUE is a BIGINT column held in a nullable long, so it keeps the full signed
				// 64-bit range, and a null reading stays distinct from zero.
				if ((this._VALUE != value))
				{
					this._VALUE = value;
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
					this._PRIVATE_DATA = value;
				}
			}
		}
		/// <summary>
		/// Like the other columns, this one accepts null; a row read back with a null session
		/// replaces the 208 default, because the mapper writes the field directly.
		/// </summary>
		[global::Devart.Data.Linq.Mapping.ColumnAttribute(Storage = "_SESSION_ID", DbType = "INTEGER", UpdateCheck = UpdateCheck.Never)]
		public long? SESSION_ID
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
	}
}
