/*
 * Maps one row of the main.COUNTERS_UUID_TIME_DATA table to a Devart LinqConnect entity. The table
 * holds time-correlated counter readings, and each nullable property is backed by a private field
 * named in its ColumnAttribute Storage setting. Loading rows therefore writes the fields directly,
 * while code that builds new rows goes through the setters. The column layout, the types, and the
 * UpdateCheck.Never setting on every column match the ULL table's entity. Both classes implement
 * ICOUNTERS_TIME_DATA with a nullable long argument.
 */
using System;
using Devart.Data.Linq.Mapping;

namespace Intel.DCA.DBAccessLayer.DbMainContext
{
	/// <summary>
	/// Data table with time correlated counter's values of UUID type
	/// 
	/// Mapped Table Name is main.COUNTERS_UUID_TIME_DATA
	/// </summary>
	[global::Devart.Data.Linq.Mapping.TableAttribute(Name="\"main\".COUNTERS_UUID_TIME_DATA")]
	public class COUNTERS_UUID_TIME_DATA : Intel.DCA.DBAccessLayer.DbMainContext.ICOUNTERS_TIME_DATA<System.Nullable<long>>
	{
		private System.Nullable<double> _TIME_STAMP_IN_ELAPSED_TIME_IN_MS;

		private System.Nullable<System.DateTime> _MEASUREMENT_TIME;

		private System.Nullable<int> _ID_INPUT;

		/// <summary>
		/// Even in this table the value is kept as a nullable long in a BIGINT column, not as a
		/// Guid.
		/// </summary>
		private System.Nullable<long> _VALUE;

		private System.Nullable<long> _PRIVATE_DATA;

		/// <summary>
		/// Unless it is overwritten, every instance built in code carries session 208 into an
		/// insert.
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
				// A setter only assigns when the value differs; because the comparison is lifted
				// over Nullable, passing null twice leaves the field untouched.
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
				// For DateTime values, equality compares ticks only. Two times with the same ticks
				// but different Kind therefore count as equal, and the stored Kind is kept.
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
		/// The property is nullable, so clearing the session is allowed. A loaded row with a NULL
		/// column replaces the 208 initializer.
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
