/*
 * Base for one reading (row) of a batch: one double per column, plus flags, time, x value,
 * location, type, comments and a Modified counter. Nearly every accessor locks a private padlock,
 * so single reads and writes are atomic. Clone copies the values array, so a snapshot does not see
 * later edits to values. Column values are turned into text and back through the units of the
 * owning batch's column. Limit checks consult the batch's HighLimit and LowLimit settings, and
 * UpdateModified draws the next counter value from the batch.
 */
using System;
using TalriZa.Portable;
using SQLitePCL.pretty;

namespace TalriZa.Model
{
	public abstract class BatchReading<T> : IBatchReading // forward-only reading data structure that is version-able and thread-safe
		where T : Batch
	{
		private readonly T _batch;
		private XmlColor _color = XmlColor.Transparent;
		private BatchReadingFlags _flags;
		private bool _hasTime;
		private bool _hasXvalue;
		private int _id;
		private int _modified;

		private Comments _comments = new Comments();
		private double _latitude = double.NaN;
		private double _longitude = double.NaN;
		private object _padlock;
		private string _type = "";
		private DateTime _time;
		private double[] _value;
		private double _xValue;


		/// <summary>
		/// Every column starts as NaN, meaning no value; latitude and longitude also start as NaN,
		/// so HasLocation stays false until both are set.
		/// </summary>
		protected BatchReading(T batch, int columnCount, BatchReadingFlags flags, int modified)
		{
			_batch = batch;
			_padlock = new object();
			_value = new double[columnCount];
			_flags = flags;
			_hasTime = false;
			_hasXvalue = false;
			_modified = modified;
			_type = "";
			_time = new DateTime(0);
			_xValue = double.NaN;
			for (var i = 0; i < _value.Length; i++)
			{
				_value[i] = double.NaN;
			}
		}

		public T Batch => _batch;

		public XmlColor Color
		{
			get => _color;
			set => _color = value;
		}

		public int ColumnCount
		{
			get
			{
				lock (_padlock)
				{
					return _value.Length;
				}
			}
		}

		public string Comment
		{
			get
			{
				lock (_padlock)
				{
					return _comments.Comment;
				}
			}
			set
			{
				lock (_padlock)
				{
					_comments.Comment = value;
				}
			}
		}

		public Comments Comments
		{
			get
			{
				lock (_padlock)
				{
					return _comments;
				}
			}
			set
			{
				lock (_padlock)
				{
					_comments = value;
				}
			}
		}

		public string DBComment
		{
			get
			{
				lock (_padlock)
				{
					return _comments.DBComment;
				}
			}
			set
			{
				lock (_padlock)
				{
					_comments.DBComment = value;
				}
			}
		}

		public BatchReadingFlags Flags
		{
			get
			{
				lock (_padlock)
				{
					return _flags;
				}
			}
			set
			{
				lock (_padlock)
				{
					_flags = value;
				}
			}
		}

		public bool HasLocation => !double.IsNaN(_longitude) && !double.IsNaN(_latitude);

		public bool HasTime
		{
			get
			{
				lock (_padlock)
				{
					return _hasTime;
				}
			}
			set
			{
				lock (_padlock)
				{
					_hasTime = value;
				}
			}
		}

		public bool HasXvalue
		{
			get
			{
				lock (_padlock)
				{
					return _hasXvalue;
				}
			}
			set
			{
				lock (_padlock)
				{
					_hasXvalue = value;
				}
			}
		}

		public int Id
		{
			get
			{
				lock (_padlock)
				{
					return _id;
				}
			}
			set
			{
				lock (_padlock)
				{
					_id = value;
				}
			}
		}

		/// <summary>
		/// True only when the IncludeInStats bit is set in Flags; other bits are ignored.
		/// </summary>
		public bool IncludeInStats
		{
			get
			{
				lock (_padlock)
				{
					return (_flags & BatchReadingFlags.IncludeInStats) == BatchReadingFlags.IncludeInStats;
				}
			}
		}

		public double Latitude
		{
			get
			{
				lock (_padlock)
				{
					return _latitude;
				}
			}
			set
			{
				lock (_padlock)
				{
					_latitude = value;
				}
			}
		}

		public double Longitude
		{
			get
			{
				lock (_padlock)
				{
					return _longitude;
				}
			}
			set
			{
				lock (_padlock)
				{
					_longitude = value;
				}
			}
		}

		public int Modified
		{
			get
			{
				lock (_padlock)
				{
					return _modified;
				}
			}
			set
			{
				lock (_padlock)
				{
					_modified = value;
				}
			}
		}

		public double OleAutomationDate => Time.ToOADate();

		public DateTime Time
		{
			get
			{
				lock (_padlock)
				{
					return _time;
				}
			}
			set
			{
				lock (_padlock)
				{
					_time = value;
				}
			}
		}

		public string Type
		{
			get
			{
				lock (_padlock)
				{
					return _type;
				}
			}
			set
			{
				lock (_padlock)
				{
					_type = value;
				}
			}
		}


		public double XValue
		{
			get
			{
				lock (_padlock)
				{
					return _xValue;
				}
			}
			set
			{
				lock (_padlock)
				{
					_xValue = value;
				}
			}
		}


		Batch IBatchReading.Batch => _batch;


		/// <summary>
		/// Indexes the per-column values; an index outside 0..ColumnCount-1 throws
		/// IndexOutOfRangeException.
		/// </summary>
		public virtual double this[int index]
		{
			get
			{
				lock (_padlock)
				{
					return _value[index];
				}
			}
			set
			{
				lock (_padlock)
				{
					_value[index] = value;
				}
			}
		}


		public object Clone()
		{
			lock (_padlock)
			{
				// MemberwiseClone copies references, so the values array is copied explicitly and
				// a new padlock is made; the Comments object stays shared with the original.
				var instance = (BatchReading<T>) MemberwiseClone();
				instance._padlock = new object();
				instance._value = (double[]) _value.Clone();
				return instance;
			}
		}

		public virtual object GetRaw(int index)
		{
			return this[index];
		}

		/// <summary>
		/// Reads a stored column value from a SQLite value as a double.
		/// </summary>
		public virtual void SetRaw(int index, ISQLiteValue data)
		{
			this[index] = data.ToDouble();
		}

		/// <summary>
		/// Returns true only when it wrote a new value. Unparseable text becomes NaN, clearing the
		/// cell, if the batch allows deleting readings in that column; otherwise the call returns
		/// false with no change.
		/// </summary>
		public virtual bool StoreEnteredValue(int column, string valueString) // convert a displayed string to a stored value
		{
			double newValue;
			if (!double.TryParse(valueString, out newValue))
			{
				if (_batch.AllowDeleteReadings(column)) // had something, but now can't be parsed, so wipe it
				{
					newValue = double.NaN;
				}
				else
				{
					return false;
				}
			}
			var units = _batch.GetColumn(column).GetUnits();
			// The entered value is converted to store units and rendered back. It is written only
			// if that text differs from what the cell shows now, so retyping the shown value
			// leaves the stored value untouched.
			if (units.ToDisplayString(units.ToStoreValue(newValue)) != ToDisplayString(column))
				// I know this is nasty, but it handles the end case. this must be the same as the display of this[column] for no change
			{
				this[column] = units.ToStoreValue(newValue);
				return true;
			}
			return false;
		}

		public virtual string ToDisplayString(int column)
		{
			// A NaN cell shows as a dash.
			if (double.IsNaN(this[column]))
			{
				return "-";
			}
			return Batch.GetColumn(column).GetUnits().ToDisplayString(this[column]);
		}

		public virtual string ToDisplayStringWithUnit(int column)
		{
			return Batch.GetColumn(column).GetUnits().ToDisplayStringWithUnit(this[column]);
		}


		/// <summary>
		/// Takes the next Modified value from the batch first, then lets the batch update its
		/// reading id.
		/// </summary>
		public void UpdateModified()
		{
			Modified = _batch.GetNextReadingModified();
			_batch.UpdateReadingId();
		}

		/// <summary>
		/// Only HighLimit and LowLimit are checked, each only when it is enabled for the column,
		/// and the comparison uses the column units' CompareStored. A NaN value is never outside
		/// limits.
		/// </summary>
		public bool IsOutsideLimits(int column)
		{
			if (double.IsNaN(_value[column]))
			{
				return false;
			}
			var units = Batch.GetColumn(column).GetUnits();
			var hasError = false;

			if (Batch.GetLimitEnabled(column, "HighLimit") &&
			    units.CompareStored(_value[column], Batch.GetLimitValue(column, "HighLimit")) > 0)
			{
				hasError = true;
			}
			if (Batch.GetLimitEnabled(column, "LowLimit") &&
			    units.CompareStored(_value[column], Batch.GetLimitValue(column, "LowLimit")) < 0)
			{
				hasError = true;
			}
			return hasError;
		}
	}
}
