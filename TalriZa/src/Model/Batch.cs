/*
 * Keeps one measurement batch in memory: readings keyed by row, string headers, per-column
 * headers, labels and photos, plus the sub-batches that a collect or multi-collect layout cuts the
 * readings into. Every setting is stored as a header string: booleans and integers in invariant
 * culture, doubles and limits as Base64 of their bytes, and dates through DateTime.ToBinary. Each
 * change raises a counter in the state struct, so callers can fetch only items modified after a
 * given counter and merge incoming items through the SetUpdated methods. Assigning CollectState or
 * MultiCollect rewrites the derived headers and rebuilds the sub-batches from the current
 * readings.
 */
namespace TalriZa.Model
{
   using TalriZa.Helpers;
   using TalriZa.Portable;
   using System;
   using System.Collections.Generic;
   using System.Globalization;
   using System.IO;
   using System.Linq;
   using System.Text;
   using System.Threading;

   /// <summary>
   /// Subclasses supply reading allocation and must offer a constructor taking (Project, string,
   /// SystemUnits), because AddSubBatch creates each sub-batch through Activator with exactly those
   /// three arguments and an empty file name. Readings are guarded by the reader-writer lock,
   /// headers, photos, labels and state by _padlock, and the sub-batch list by its own lock. The
   /// AddReading overloads and FillBatchUpToIncluded also lock on the instance itself.
   /// </summary>
   public abstract class Batch : BaseItem, IGenerateReport

      {
      #region Fields
      /// <summary>
      /// HighLimit, LowLimit and Nominal are the only limit ids that the limit getters, setters and
      /// GetRawLimitName accept; any other string makes them throw.
      /// </summary>
      public const string HighLimit = "HighLimit";
      public const string LowLimit = "LowLimit";
      public const int MaxNoteSize = 1024 * 16;
      public const string Nominal = "Nominal";
      /// <summary>
      /// Marks a collect built by BuildFixedBatchCollect. UpdateColumnsForReading compares a
      /// collect's Guid against it to decide whether that collect's reading columns must follow the
      /// visible columns.
      /// </summary>
      public const string FixedBatchGuid = "f32343f3-53fa-43db-83ba-df3a17237b35";
      /// <summary>
      /// Keyed by an id taken from _photoMaxId, not by display order; each photo's Position carries
      /// the order and is renumbered when a photo is deleted.
      /// </summary>
      private readonly Dictionary<int, BatchPhoto> _batchPhotos = new Dictionary<int, BatchPhoto>();
      private readonly Dictionary<string, BatchColumn> _columnTypes = new Dictionary<string, BatchColumn>();
      /// <summary>
      /// Ids of deleted photos, handed out as a copy by GetDeletedPhotos until ClearDeletedPhotos
      /// empties the list.
      /// </summary>
      private readonly List<int> _photosDelete = new List<int>();
		/// <summary>
		/// Each entry wraps a separate Batch of the same runtime type whose rows are the same
		/// reading objects as this batch's rows, not copies of them.
		/// </summary>
		private readonly List<SubBatch> _subBatches = new List<SubBatch>();
      /// <summary>
      /// Deserialised lazily from the COLLECT header; SetUpdatedHeaders resets it so the next read
      /// picks up new header text.
      /// </summary>
      private CollectState _collectCache = null;
		/// <summary>
		/// Keyed by (column index, header id). SetColumnHeader replaces an entry only when the
		/// value changes, stamping it with the next ColumnHeaderModified.
		/// </summary>
		private Dictionary<ColumnHeaderTuple, BatchColumnHeader> _batchColumnHeaders = new Dictionary<ColumnHeaderTuple, BatchColumnHeader>();
      private BatchColumn[] _batchColumns = new BatchColumn[0];
      private Dictionary<string, BatchHeader> _batchHeaders = new Dictionary<string, BatchHeader>();
      private Dictionary<string, BatchLabel> _batchLabels = new Dictionary<string, BatchLabel>();
      /// <summary>
      /// Maps row index to reading for rows 0 to RowCount-1. Rows whose reading fails
      /// ShouldIncrementId are also listed in _excludedReadings.
      /// </summary>
      private Dictionary<int, IBatchReading> _batchReadings = new Dictionary<int, IBatchReading>();
      /// <summary>
      /// Null until DataColumns parses DATA_COLUMNS; SetupColumns and SetUpdatedHeaders set it back
      /// to null to force a re-parse.
      /// </summary>
      private DataColumnInfo[] _dataColumnsCache;
      private DataColumnInfo[] _defaultDataColumns = new DataColumnInfo[0];
      private string[] _defaultVisibleColumns = new string[0];
      /// <summary>
      /// Sorted keys let GetIncludedReading and GetLastIncluded skip excluded rows in one ascending
      /// pass; the stored bool is always true and only the keys matter.
      /// </summary>
      private SortedList<int, bool> _excludedReadings = new SortedList<int, bool>();
      /// <summary>
      /// Starts inverted against _toDate so the first timed reading passed to UpdateDateRange sets
      /// both ends of the range.
      /// </summary>
      private DateTime _fromDate = DateTime.MaxValue;
      /// <summary>
      /// Null means HAS_COLLECT has not been read yet; HasCollect fills it on first use, and the
      /// CollectState setter sets it directly.
      /// </summary>
      private bool? _hasCollect = null;
      private bool? _hasMultiCollect = null;
      /// <summary>
      /// Number of readings that passed ShouldIncrementId and were given an Id. AddReading with
      /// updateId false, as used for sub-batches, leaves it unchanged.
      /// </summary>
      private int _includedCount;
      private bool _hasType;
      /// <summary>
      /// Next Id to hand out, so the first counted reading gets Id 1. DeleteAfterAndIncludingRow
      /// lowers it, and the two renumbering methods reset it.
      /// </summary>
      private int _lastId = 1;
      private StateStruct _lastSyncState;
      private object _padlock = new object();
      private Batch _parent;
      private int _photoMaxId;
      private Project _project;
      private ReaderWriterLock _readerWriterLock = new ReaderWriterLock();
      /// <summary>
      /// Holds RowCount and the per-kind Modified counters; each local change pre-increments the
      /// matching counter, so stamps start at 1.
      /// </summary>
      private StateStruct _state;
      private object _subBatchPadLock = new object();
      private DateTime _toDate = DateTime.MinValue;
      private SystemUnits _units;
      /// <summary>
      /// Null until VisibleColumns reads the header or a default; the setter and SetUpdatedHeaders
      /// replace or reset it.
      /// </summary>
      private string[] _visibleColumnsCache = null;
      #endregion Fields

      #region Constructors
      /// <summary>
      /// Only the project and units are stored. Readings, headers and columns start empty, and
      /// ColumnCount stays zero until SetupColumns builds the column array.
      /// </summary>
      protected Batch(Project project, string fileName, SystemUnits units)
         : base(fileName)
         {
         _project = project;
         _units = units;
         #endregion Constructors
         }

      /// <summary>
      /// Creates an empty reading of the subclass's kind for the given flags; the AddReading
      /// overload with a reading number relies on it for every appended reading.
      /// </summary>
      public abstract IBatchReading AllocateReading(BatchReadingFlags flags);

      public abstract IBatchReading AllocateReading(BatchReadingFlags flags, int batchReadingModified);

      #region Properties
      /// <summary>
      /// Grid mode needs both BatchGridRows and BatchGridColumns above zero; NextReadingNumber and
      /// ShouldIncrementId test both values, and the defaults of 0 switch grid mode off.
      /// </summary>
      public int BatchGridColumns
         {
         get { return GetHeader("GRID_NUM_COLUMNS", 0); }
         set { SetHeader("GRID_NUM_COLUMNS", value); }
         }

      public BatchGridDirections BatchGridDirection
         {
         get { return (BatchGridDirections)GetHeader("GRID_DIRECTION", 0); }
         set { SetHeader("GRID_DIRECTION", (int)value); }
         }

      public int BatchGridRows
         {
         get { return GetHeader("GRID_NUM_ROWS", 0); }
         set { SetHeader("GRID_NUM_ROWS", value); }
         }

      public virtual string BatchTypeDescription
         {
         get { return ""; }
         }

      /// <summary>
      /// Any collect takes priority over the multi-collect headers, in line with HasMultiCollect
      /// reporting true whenever HasCollect is true.
      /// </summary>
      public int MultiCollectCount
         {
         get
            {
            if (HasCollect)
               return CollectCount;
            return GetHeader("MULTI_COLLECT_COUNT", 0);
            }
         }

      public string MultiCollectName
         {
         get
            {
            if (HasCollect)
               return CollectName;
            return GetHeader("MULTI_COLLECT_NAME", "");
            }
         }

		public int CollectCount
         {
         get { return GetHeader("COLLECT_COUNT", 0); }
         }

      public String CollectName
         {
         get { return GetHeader("COLLECT_NAME", ""); }
         }

      public Boolean CollectNewBatch
         {
         get { return GetHeader("COLLECT_NEW_BATCH", false); }
         }

      public Boolean CollectPrompt
         {
         get { return GetHeader("COLLECT_PROMPT", false); }
         }

      /// <summary>
      /// Clears the list and regroups every row from row 0. Each group takes rows until it holds
      /// the layout's reading count of rows that pass ShouldIncrementId, so an excluded row stays
      /// inside the group it falls in. For example, a count of 3 and 7 counted rows give groups of
      /// 3, 3 and 1 named "1", "2" and "3". With neither kind of collect, the method leaves the
      /// existing list untouched.
      /// </summary>
      public void RebuildSubBatches()
         {
			if (HasMultiCollect)
				{
				var multiCollect = MultiCollect;
      		lock (_subBatchPadLock)
      			{
      			_subBatches.Clear();
      			int subBatchFirstSize = 0;
					// The reader lock stays held across AddSubBatch, which takes the reader lock
					// and the sub-batch lock again. ReaderWriterLock and Monitor both let the same
					// thread re-enter, so these nested calls do not block.
					_readerWriterLock.AcquireReaderLock(Timeout.Infinite);
					try
						{
						while (subBatchFirstSize < RowCount)
							{
							int subBatchSize = 0;
							int startOfSubBatch = subBatchFirstSize;
							while (subBatchSize < multiCollect.TotalReadingCount && subBatchFirstSize < RowCount)
								{
								if (ShouldIncrementId(_batchReadings[subBatchFirstSize].Flags))
									subBatchSize++;
								subBatchFirstSize++;
								}

							// The group is named from the running sub-batch count plus one and
							// starts at the row where this pass began.
							AddSubBatch((SubBatchCount + 1).ToString(), startOfSubBatch, subBatchSize);
							}
						}
					finally
						{
						_readerWriterLock.ReleaseReaderLock();
						}
      			}
      		}
			else if (HasCollect)
				{
				// Same grouping as the multi-collect branch above, but sized by the collect's
				// ReadingCount instead of the multi-collect's TotalReadingCount.
				var collect = CollectState;
				lock (_subBatchPadLock)
					{
					_subBatches.Clear();

					int subBatchFirstSize = 0;
					_readerWriterLock.AcquireReaderLock(Timeout.Infinite);
					try
						{
						while (subBatchFirstSize < RowCount)
							{
							int subBatchSize = 0;
							int startOfSubBatch = subBatchFirstSize;
							while (subBatchSize < collect.ReadingCount && subBatchFirstSize < RowCount)
								{
								if (ShouldIncrementId(_batchReadings[subBatchFirstSize].Flags))
									subBatchSize++;
								subBatchFirstSize++;
								}

							AddSubBatch((SubBatchCount + 1).ToString(), startOfSubBatch, subBatchSize);
							}
						}
					finally
						{
						_readerWriterLock.ReleaseReaderLock();
						}
					}
				}
		}

      private MultiCollect _multiCollectCache = null;
		public MultiCollect MultiCollect
			{
			// When there is no collect, the getter deserialises MULTI_COLLECT once. When there is
			// a collect, it builds a one-area multi-collect from the collect's image and item
			// positions instead. Either result is cached in _multiCollectCache and returned on
			// later calls.
			get
				{
				if (!HasCollect && HasMultiCollect && _multiCollectCache == null)
					{
					_multiCollectCache = MultiCollect.DeserialiseFromString(GetHeader("MULTI_COLLECT", ""));
					}
				else if (HasCollect && _multiCollectCache == null)	// create multi collect from collect for new features, etc
					{
					_multiCollectCache = new MultiCollect();
					var collect = new CustomCollect();
					collect.LoadState(CollectState);

					_multiCollectCache.Guid = collect.Guid;
					// The collect image carries one extra leading byte, the one
					// BuildFixedBatchCollect writes at index 0; copying from source index 1 drops
					// that byte from the picture data.
					_multiCollectCache.Image = new byte[collect.Image.Length];
					_multiCollectCache.Name = collect.Name;
					Array.Copy(collect.Image, 1, _multiCollectCache.Image, 0, collect.Image.Length - 1);

					var img = new OxyPlot.OxyImageRaw(_multiCollectCache.Image);
					float imgScaleX;
					float imgScaleY;
					// The longer side maps to 1 and the shorter side's scale becomes long divided
					// by short. For example, a 200 by 100 image gives imgScaleX 1 and imgScaleY 2.
					if (img.Width > img.Height)
						{
						imgScaleX = 1f;
						imgScaleY = (float)img.Width / img.Height;
						}
					else
						{
						imgScaleX = (float)img.Height / img.Width;
						imgScaleY = 1f;
						}

					// A single area spanning the whole unit square, with an empty description,
					// receives every reading of the collect.
					var area = new MultiCollectArea
						{
						Description = "",
						X = 0f,
						Y = 0f,
						Width = 1f,
						Height = 1f
						};

					// Points are added in ascending Reading order. Each point is the item's centre
					// divided by ImageSize and then multiplied by the axis scale; with ImageSize
					// written as S, an item at X 100 with width 50 gives (100 + 25) / S before
					// scaling.
					foreach (var item in collect.Items.Cast<CollectItemReading>().OrderBy(x => x.Reading))
						{
						area.Readings.Add(new MultiCollectReading
						{
						Placed = true,
						X = (item.X + item.Width/2f) / CollectState.ImageSize * imgScaleX,
						Y = (item.Y + item.Height/2f) / CollectState.ImageSize * imgScaleY,
						});
						}

					_multiCollectCache.Areas.Add(area);
					}

				return _multiCollectCache;
				}
			set
				{
				// A non-null value writes the serialised form, the flag, the name and the count
				// headers, caches the value and regroups the rows. Null writes cleared headers and
				// empties the sub-batch list without regrouping.
				if (value != null)
					{
					SetHeader("MULTI_COLLECT", MultiCollect.SerialiseToString(value));
					SetHeader("HAS_MULTI_COLLECT", true.ToString(CultureInfo.InvariantCulture));
					SetHeader("MULTI_COLLECT_NAME", value.Name);
					SetHeader("MULTI_COLLECT_COUNT", value.TotalReadingCount.ToString(CultureInfo.InvariantCulture));
					_multiCollectCache = value;
					_hasMultiCollect = true;
					RebuildSubBatches();
					}
				else
					{
					SetHeader("HAS_MULTI_COLLECT", false.ToString(CultureInfo.InvariantCulture));
					SetHeader("MULTI_COLLECT_NAME", "");
					SetHeader("MULTI_COLLECT_COUNT", 0.ToString(CultureInfo.InvariantCulture));
					SetHeader("MULTI_COLLECT", "");
					_multiCollectCache = null;
					_hasMultiCollect = false;
					lock (_subBatchPadLock)
						{
						_subBatches.Clear();
						}
					}
				}
			}
         
		public CollectState CollectState
         {
         get
            {
            // Deserialised only while HAS_COLLECT is true and nothing is cached; otherwise the
            // getter returns the cache, which is null for a batch without a collect.
            if (HasCollect && _collectCache == null)
               _collectCache = CollectState.DeserialiseFromString(GetHeader("COLLECT", ""));
            return _collectCache;
            }
         set
            {
            // Besides the serialised collect, the name, reading count, prompt and BatchPerSet
            // values get headers of their own. CollectName, CollectCount, CollectPrompt and
            // CollectNewBatch read those headers directly, without deserialising. The sub-batches
            // are regrouped at the end.
            if (value != null)
               {
               SetHeader("COLLECT", CollectState.SerialiseToString(value));
               SetHeader("HAS_COLLECT", true.ToString(CultureInfo.InvariantCulture));
               SetHeader("COLLECT_NAME", value.Name);
					SetHeader("COLLECT_COUNT", value.ReadingCount.ToString(CultureInfo.InvariantCulture));
               SetHeader("COLLECT_PROMPT", value.Prompt.ToString(CultureInfo.InvariantCulture));
               SetHeader("COLLECT_NEW_BATCH", value.BatchPerSet.ToString(CultureInfo.InvariantCulture));
               _collectCache = value;
               _hasCollect = true;
					RebuildSubBatches();
               }
            else
               {
               SetHeader("HAS_COLLECT", false.ToString(CultureInfo.InvariantCulture));
               SetHeader("COLLECT_NAME", "");
               SetHeader("COLLECT_COUNT", 0.ToString(CultureInfo.InvariantCulture));
               SetHeader("COLLECT_PROMPT", false.ToString(CultureInfo.InvariantCulture));
               SetHeader("COLLECT_NEW_BATCH", false.ToString(CultureInfo.InvariantCulture));
               SetHeader("COLLECT", "");
               _collectCache = null;
               _hasCollect = false;
					lock (_subBatchPadLock)
						{
						_subBatches.Clear();
						}
					}
            }
         }

		public int ColumnCount
         {
         // This is the length of the column array built by SetupColumns, not of DataColumns, so it
         // is zero before SetupColumns runs even when DATA_COLUMNS is set.
         get { lock (_padlock) return _batchColumns.Length; }
         }

      public Dictionary<string, BatchColumn> ColumnTypes
         {
         get { return _columnTypes; }
         }

      public DateTime CreatedDate
         {
         // Reads EDITED_DATE first, falls back to CREATED_DATE and then to a fixed default. The
         // setter only ever writes EDITED_DATE.
         get { return GetHeader("EDITED_DATE", GetHeader("CREATED_DATE", new DateTime(2001, 1, 1))); }
         set { SetHeader("EDITED_DATE", value); }
         }

      public DataColumnInfo[] DataColumns
         {
         get
            {
            lock (_padlock)
               {
               // DATA_COLUMNS holds comma-separated entries of pipe-separated fields. For example,
               // "a|b,c|d|e" yields two infos: the first built from two fields and the second from
               // three. A missing or empty header falls back to DefaultDataColumns.
               if (_dataColumnsCache == null)
                  {
		            string dc = GetHeader("DATA_COLUMNS", "");
		            if (string.IsNullOrEmpty(dc))
			            {
			            _dataColumnsCache = DefaultDataColumns;
			            }
		            else
			            {
			            string[] columns = dc.Split(',');
			            _dataColumnsCache = new DataColumnInfo[columns.Length];
			            for (int i = 0; i < columns.Length; i++)
				            {
				            string[] split = columns[i].Split('|');
				            if (split.Length >= 3)
					            _dataColumnsCache[i] = new DataColumnInfo(split[0], split[1], split[2]);
				            else
					            _dataColumnsCache[i] = new DataColumnInfo(split[0], split[1]);
				            }
			            }
		            // A clone is returned on the parsing path, so a caller editing that array
		            // leaves the cache as it is.
		            return (DataColumnInfo[])_dataColumnsCache.Clone();
                  }
               }

            return _dataColumnsCache;
            }
         set
            {
            // Each column's ToDelimitedString output is joined with commas. Only the header is
            // written here; SetupColumns clears the parsed cache before rebuilding the columns.
            string allcolumns = "";
            foreach (var column in value)
              {
              if (!string.IsNullOrEmpty(allcolumns))
                 allcolumns += ",";

              allcolumns += column.ToDelimitedString();
              }

            SetHeader("DATA_COLUMNS", allcolumns);
            }
         }

      public DataColumnInfo[] DefaultDataColumns
         {
         get { return _defaultDataColumns; }
         set { _defaultDataColumns = value; }
         }

      public string[] DefaultVisibleColumns
         {
         get { return _defaultVisibleColumns; }
         set { _defaultVisibleColumns = value; }
         }

      public DateTime FromDate
         {
         get
            {
            lock (_padlock)
               {
               return _fromDate;
               }
            }
         }

      public string GaugeId
         {
         get { return GetHeader("GAUGE_ID", ""); }
         set { SetHeader("GAUGE_ID", value); }
         }

      public string GaugePCBId
         {
         get { return GetHeader("GAUGE_PCB_ID", ""); }
         set { SetHeader("GAUGE_PCB_ID", value); }
         }

      public string GaugeType
         {
         get { return GetHeader("GAUGE_TYPE", ""); }
         set { SetHeader("GAUGE_TYPE", value); }
         }

      public string GaugeUserId
         {
         get { return GetHeader("GAUGE_USER_ID", ""); }
         set { SetHeader("GAUGE_USER_ID", value); }
         }

      public bool HasMapData
         {
         // True as soon as one reading both has a location and counts in statistics. An empty
         // batch gives false.
         get
            {
            _readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            try
               {
               foreach (var reading in _batchReadings.Values)
                  {
                  if (reading.HasLocation && reading.IncludeInStats)
                     return true;
                  }
               return false;
               }
            finally
               {
               _readerWriterLock.ReleaseReaderLock();
               }
            }
         }

		public bool HasMultiCollect
			{
			get
				{
				lock (_padlock)
					{
					// Both the HasCollect call and the lock below take _padlock; Monitor re-entry
					// lets the nested lock succeed on the same thread.
					if (HasCollect)	// collect can have multicollect items, and multicollect can be imported from transfer data
						return true;

					// Read from the header only once; the MultiCollect setter updates the cached
					// flag directly.
					if (_hasMultiCollect == null)
						_hasMultiCollect = GetHeader("HAS_MULTI_COLLECT", false);
					return (bool)_hasMultiCollect;
					}
				}
			}

      public bool HasCollect
         {
         get
            {
            lock (_padlock)
               {
               if (_hasCollect == null)
                  _hasCollect = GetHeader("HAS_COLLECT", false);
               return (bool)_hasCollect;
               }
            }
         }

      public virtual bool HasDateTime
         {
         get { return GetHeader("HAS_DATETIME", false); }
         set { SetHeader("HAS_DATETIME", value); }
         }

      public virtual bool HasType
         {
         get { return _hasType; }
         set	{ _hasType = value;}
         }

      public bool HasOffset
         {
         get { return GetHeader("HAS_OFFSET", false); }
         set { SetHeader("HAS_OFFSET", value); }
         }

      public virtual bool HasRelativeTime
         {
         get { return GetHeader("HAS_RELATIVE_TIME", false); }
         set { SetHeader("HAS_RELATIVE_TIME", value); }
         }

      public int IncludedCount
         {
         get
            {
            return _includedCount;
            }
         set
            {
            _includedCount = value;
            }
         }

      public StateStruct LastSyncState
         {
         get
            {
            lock (_padlock)
               {
               return _lastSyncState;
               }
            }
         set
            {
            lock (_padlock)
               {
               _lastSyncState = value;
               }
            }
         }

      public string Note
         {
         get { return GetHeader("NOTE", ""); }
         set { SetHeader("NOTE", value); }
         }

      public string OriginalId
         {
         get { return GetHeader("ORIGINAL_ID", ""); }
         set { SetHeader("ORIGINAL_ID", value); }
         }

      public Batch Parent
         {
         get
            {
            lock (_padlock)
               {
               return _parent;
               }
            }
         set
            {
            lock (_padlock)
               {
               _parent = value;
               }
            }
         }

      public string PathInProject
         {
         // Relative path from the project database's folder to this batch database's folder, as
         // computed by PathHelper.
         get { return PathHelper.RelativePathTo(Path.GetDirectoryName(_project.SqliteFilePath), Path.GetDirectoryName(SqliteFilePath)); }
         }

      public int PhotoCount
         {
         get
            {
            lock (_padlock)
               {
               return _batchPhotos.Count();
               }
            }
         }

      public Project Project
         {
         get { return _project; }
         }

      public virtual string ReadingDataType
         {
         get { return "REAL"; }
         }

      public int RowCount
         {
         get
            {
            lock (_padlock)
               {
               // RowCount counts every stored row, excluded ones included; IncludedCount counts
               // only the rows given an Id.
               return _state.RowCount;
               }
            }
         protected set
            {
            lock (_padlock)
               {
               _state.RowCount = value;
               }
            }
         }

      public string GetIndexedRelativePath(string indexedRoot)
         {
         // Relative path from indexedRoot to the batch database file itself, not to its folder.
         return PathHelper.RelativePathTo(indexedRoot, this.SqliteFilePath);
         }

      public Boolean ShowCollect
         {
         // Without a SHOW_COLLECT header, the default follows HasCollect, so a batch with a
         // collect shows it until the setting is written.
         get { return GetHeader("SHOW_COLLECT", HasCollect); }
         set { SetHeader("SHOW_COLLECT", value); }
         }

      public StateStruct State
         {
         get
            {
            lock (_padlock)
               {
               return _state;
               }
            }
         }

      public virtual StatisticFormatType StatisticFormatType
         {
         get { return StatisticFormatType.RawStoreValue; }
         }

		public int SubBatchCount
			{
			get
				{
				lock (_subBatchPadLock)
					{
					return _subBatches.Count;
					}
				}
			}

		public int SubBatchFirstSize
			{
			get
			{
			lock (_subBatchPadLock)
				{
				// Size of the first sub-batch only, or 0 when no sub-batches exist.
				return _subBatches.Count > 0 ? _subBatches[0].Batch.RowCount : 0;
				}
			}
			}

      public DateTime ToDate
         {
         get
            {
            lock (_padlock)
               {
               return _toDate;
               }
            }
         }

      public SystemUnits Units
         {
         get { return _units; }
         }

      public bool HasUpdatedDate
         {
         get { return HasHeader("UPDATED_DATE"); }
         }

      public DateTime UpdatedDate
         {
         get
            {
            // Without an UPDATED_DATE header the value falls back to CreatedDate, so
            // HasUpdatedDate is the way to tell the two apart.
            if (HasHeader("UPDATED_DATE"))
               return GetHeader("UPDATED_DATE", new DateTime(2001, 1, 1));
            else
               return CreatedDate;
            }
         set
            {
            SetHeader("UPDATED_DATE", value);
            }
         }

      public virtual int VisibleColumnCount
         {
         get
            {
            lock (_padlock)
               {
               // The cached length is used when available; otherwise VisibleColumns builds the
               // cache first, which may pick columns from the stored data.
               if (_visibleColumnsCache != null)
                  return _visibleColumnsCache.Length;
               else
                  return this.VisibleColumns.Length;
               }
            }
         }

      public string[] VisibleColumns
         {
         get
            {
            lock (_padlock)
               {
               // Without a VISIBLE_COLUMNS header, a batch that has rows gets the columns that
               // hold data. ShowColumnsThatHaveData saves them through the setter, which fills the
               // cache and writes the header. An empty batch uses DefaultVisibleColumns and writes
               // no header. A header that is present but empty gives no visible columns.
               if (_visibleColumnsCache == null)
                  {
                  if (!HasHeader("VISIBLE_COLUMNS"))
                     {
                     if (this.RowCount > 0)
                        this.ShowColumnsThatHaveData();
                     else
                        _visibleColumnsCache = DefaultVisibleColumns;
                     }
                  else
                     {
                     string vc = GetHeader("VISIBLE_COLUMNS", "");
                     if (!string.IsNullOrEmpty(vc))
                        _visibleColumnsCache = vc.Split(',');
                     else
                        _visibleColumnsCache = new string[0];
                     }
                  }

               // A clone is returned, so callers can edit the array without changing the cache.
               return (string[])_visibleColumnsCache.Clone();
               }
            }
         set
            {
            lock (_padlock)
               {
               _visibleColumnsCache = value;
               // The ids are joined with commas, the same format the getter splits on.
               string allcolumns = string.Join(",", value);
               SetHeader("VISIBLE_COLUMNS", allcolumns);
               }
            }
         }

      #endregion Properties

      #region Methods

      #region Public Methods

      public virtual void GetMinMaxColumn(int column, out int minColumn, out int maxColumn)
         {
         minColumn = -1;
         maxColumn = -1; //Use -1 as the "no minimum/maximum" value since it is never a minimum/maximum.
         }

      public static string[] GetDefaultLimitIds()
         {
         return new[] { Batch.HighLimit, Batch.LowLimit, Batch.Nominal };
         }

      /// <summary>
      /// Converts a zero-based index to spreadsheet-style letters. For example, 0 gives "A", 25
      /// gives "Z" and 26 gives "AA". For 27 the dividend is 28, so the first modulo 1 gives "B",
      /// then (28 - 1) / 26 = 1 gives "A", and the result is "AB".
      /// </summary>
      public static string GetGridColumnName(int column)
         {
         string name = "";
         int dividend = column + 1;
         while (dividend > 0)
            {
            int modulo = (dividend - 1) % 26;
            name = Convert.ToChar(65 + modulo).ToString() + name;
            dividend = (dividend - modulo) / 26;
            }
         return name;
         }

		/// <summary>
		/// Builds a collect whose count readings are stacked in a single column over the background
		/// image. The image array gets one leading byte set to 1 ahead of the background bytes; the
		/// MultiCollect getter skips that byte when reading the picture back.
		/// </summary>
		static CollectState BuildFixedBatchCollect(Type batchType, Byte[] background, Int32 count)
			{
			byte[] image = new byte[background.Length + 1];
			Array.Copy(background, 0, image, 1, background.Length);
			image[0] = 1;
			var collect = new CustomCollect
				{
				Name = String.Format(AppResources.FixedBatchX, count),
				Description = "",
				BatchPerSet = false,
				BatchType = batchType,
				Guid = FixedBatchGuid,
				Prompt = false,
				ReadingCount = count,
				Image = image,
				      
				};

			// Each reading gets a slot one count-th of ImageSize tall, centred horizontally. Its
			// centre is placed half a slot into the slot plus the padding, and its height is the
			// slot minus twice the padding. With count 4, reading 2 is centred at 2.5 slots plus
			// 0.1 slot.
			var unitSize = CollectState.ImageSize / count;
			var originX = CollectState.ImageSize / 2;
			var heightPadding = unitSize * 0.1f;	// padding for easier clicking
			for (int i = 0; i < collect.ReadingCount; i++)
				{
				// Each item is constructed with the collect passed in and a zero-based Reading
				// index matching its slot.
				var item = new CollectItemReading(collect)
					{
					MidX = originX,
					MidY = i * unitSize + unitSize / 2 + heightPadding,
					MidHeight = unitSize - heightPadding * 2,
					MidWidth = unitSize,
					Reading = i
					};
				}

			// The returned state is what CollectState's setter serialises into the COLLECT header.
			var state = collect.SaveState();
			return state;
			}

		/// <summary>
		/// The generic form fixes the batch type at compile time; the instance overload below uses
		/// the runtime type of this batch.
		/// </summary>
		public static CollectState BuildFixedBatchCollect<T>(byte[] background, int count) where T : Batch
			{
			return BuildFixedBatchCollect(typeof(T), background, count);
			}

		public CollectState BuildFixedBatchCollect(byte[] background, int count)
			{
			return BuildFixedBatchCollect(GetType(), background, count);
			}

		public void AddFixedBatchCollect(byte[] background, int count)
			{
			var state = BuildFixedBatchCollect(background, count);
		   // ReadingColumns is filled before the assignment, so the serialised collect carries the
		   // current visible column indexes. Assigning CollectState then writes all collect
		   // headers and regroups the rows.
		   state.ReadingColumns = GetVisibleColumnIndexes();
		   CollectState = state;
			}

      public BatchPhoto AddPhoto(byte[] data, string name, string comments)
         {
         lock (_padlock)
            {
            // The new photo's Position equals the current count, which puts it last. Its key comes
            // from _photoMaxId, which only grows, so a deleted photo's key is never handed out
            // again by this method.
            var photo = new BatchPhoto(data, name, comments, _batchPhotos.Count, ++_state.PhotoModified);
            _batchPhotos[_photoMaxId] = photo;
            _photoMaxId++;
            return photo;
            }
         }

		public void AddReading(IBatchReading reading, bool updateId)
      	{
			// Appends the reading at row RowCount. With updateId false, as used when filling
			// sub-batches, the reading keeps the Id it already has, and IncludedCount and the date
			// range stay unchanged.
			lock (this)
				{
				_readerWriterLock.AcquireWriterLock(Timeout.Infinite);
				try
					{
					_batchReadings[_state.RowCount] = reading;
					if (!ShouldIncrementId(reading.Flags))
						_excludedReadings.Add(_state.RowCount, true);
					}
				finally
					{
					_readerWriterLock.ReleaseWriterLock();
					}
				if (ShouldIncrementId(reading.Flags) && updateId)
					{
					reading.Id = _lastId++;
					UpdateDateRange(reading);
					_includedCount++;
					}
				_state.RowCount++;
				}
			}

		// row is array for each unit, containing recorded value by a gage
		public IBatchReading AddReading(DateTime? time, double[] row, BatchReadingFlags flags, double longitude = Double.NaN, double latitude = Double.NaN, String side = "",
			Int32 readingNumber = -1, bool generateSubBatch = true)
			{
			// A readingNumber above zero overwrites the reading that already carries that Id,
			// first appending NaN placeholder rows until enough counted readings exist. Otherwise
			// a freshly allocated reading is appended. For example, with 3 counted readings and
			// readingNumber 5, placeholders get Ids 4 and 5, and then reading 5 takes the given
			// flags, time and values.
			lock (this)
				{
				IBatchReading reading;
      		if (readingNumber > 0)
					{
					var unset = new double[ColumnCount];
					for (int i = 0; i < ColumnCount; i++)
						unset[i] = Double.NaN;
					// The IncludeInStats flag alone makes ShouldIncrementId true, so each
					// placeholder raises IncludedCount and this loop ends.
					while (IncludedCount < readingNumber)	// usually not the case
						{
						var r = AddReading(DateTime.Now, unset, BatchReadingFlags.IncludeInStats, Double.NaN, Double.NaN, "", -1, false);
						UpdateSubBatchesWithReading(r);
						}
					reading = GetReading(RowOfReadingNumber(readingNumber));
					reading.Flags = flags;
					}
				else
					{
      			reading = AllocateReading(flags);
					}

				if (time.HasValue)
					reading.Time = time.Value;
				reading.HasTime = time.HasValue;
				// Only the first min(reading.ColumnCount, row.Length) values are copied. Extra
				// values in row are ignored, and any remaining columns keep the reading's own
				// values.
				for (int i = 0; i < Math.Min(reading.ColumnCount, row.Length); i++)
					reading[i] = row[i];
				reading.Longitude = longitude;
				reading.Latitude = latitude;
				reading.Type = side;
				// Only counted readings widen FromDate and ToDate, and only those whose HasTime is
				// true.
				if (ShouldIncrementId(reading.Flags))
					{
					UpdateDateRange(reading);
					}
				if (readingNumber > 0)
					{
					// The overwritten reading gets a fresh ReadingModified stamp, so GetReadings
					// with an earlier afterModified returns it again.
					reading.Modified = GetNextReadingModified();
					}
				else
					{
					// A counted reading gets the next Id. A reading that does not count gets no Id
					// and is recorded in the excluded set under its row.
					_readerWriterLock.AcquireWriterLock(Timeout.Infinite);
					try
						{
						_batchReadings[_state.RowCount] = reading;
						if (ShouldIncrementId(reading.Flags))
							{
							reading.Id = _lastId++;
							_includedCount++;
							}
						else
							_excludedReadings.Add(_state.RowCount, true);
						}
					finally
						{
						_readerWriterLock.ReleaseWriterLock();
						}
					_state.RowCount++;
					}
				// A numbered reading is already in its sub-batch, as a placeholder or as before.
				if (generateSubBatch && readingNumber <= 0)
					UpdateSubBatchesWithReading(reading);

				return reading;
				}
			}

		public void AddReadingToLastSubBatch(int startOfSubBatch, IBatchReading reading)
			{
			// Picks the first sub-batch whose starting row, found by summing the earlier sub-batch
			// sizes, is at or beyond startOfSubBatch. With sizes 3 and 3, a start of 3 selects
			// index 1. A start of 6 matches none, and then the reading is added to no sub-batch.
			lock (_subBatchPadLock)
				{
				var currentStart = 0;
				var subBatch = -1;
				for (var i=0; i<_subBatches.Count; i++)
					{
					if (currentStart >= startOfSubBatch)
						{
						subBatch = i;
						break;
						}
					currentStart += _subBatches[i].Batch.RowCount;
					}

				if (subBatch != -1)
					{
					_readerWriterLock.AcquireReaderLock(Timeout.Infinite);
					try
						{
						_subBatches[subBatch].Batch.AddReading(reading, false);
						}
					finally
						{
						_readerWriterLock.ReleaseReaderLock();
						}
					}
				}
			}

		protected void UpdateSubBatchesWithReading(IBatchReading reading)
			{
			// Relies on IncludedCount already counting the new reading. With CollectCount 4,
			// IncludedCount values 1, 5 and 9 open new sub-batches starting at 0, 4 and 8.
			// IncludedCount 7 gives a start of 6 - 6 % 4 = 4 and appends the reading to the
			// sub-batch starting there.
			if (HasCollect)
				{
				if (IncludedCount > 0 && IncludedCount%CollectCount == 1)	// start new batch
					{
					var name = (SubBatchCount + 1).ToString(CultureInfo.InvariantCulture);
					AddSubBatch(name, IncludedCount-1, 1);
					}
				else if (IncludedCount > 0)
					{
					var startOfSubBatch = IncludedCount - 1;
					startOfSubBatch = startOfSubBatch - startOfSubBatch%CollectCount;
					AddReadingToLastSubBatch(startOfSubBatch, reading);
					}
				}
			else if (HasMultiCollect) // same principle as above, but the batches can be infinitely long and don't restart
				{
				if (IncludedCount > 0 && IncludedCount%MultiCollectCount == 1)	// start new batch
					{
					var name = (SubBatchCount + 1).ToString(CultureInfo.InvariantCulture);
					AddSubBatch(name, IncludedCount-1, 1);
					}
				else if (IncludedCount > 0)
					{
					var startOfSubBatch = IncludedCount - 1;
					startOfSubBatch = startOfSubBatch - startOfSubBatch % MultiCollectCount;
					AddReadingToLastSubBatch(startOfSubBatch, reading);
					}
				}
			}

      public void AddSubBatch(String name, Int32 start, Int32 count)
         {
			// Create a new batch object of the correct type for the sub batch
			var batch = (Batch)Activator.CreateInstance(GetType(), new object[]{Project, "", Units});
         // The sub-batch points back to this batch through Parent and gets no file name of its
         // own.
         batch.Parent = this;

			// Copy readings
			lock (_subBatchPadLock)
				{
				_readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				try
					{
					// Rows start to start + count - 1 are copied, clipped at RowCount; start 4
					// with count 3 and RowCount 6 copies rows 4 and 5. Passing false keeps the
					// parent's Ids on the shared reading objects.
					for (int i = start; i < Math.Min(RowCount, start + count); i++)
						batch.AddReading(_batchReadings[i], false);
               }
				finally
					{
					_readerWriterLock.ReleaseReaderLock();
					}
				_subBatches.Add(new SubBatch(name, batch));
				}
         }

      public virtual bool AllowDeleteReadings(int column)
         {
         return true;
         }

      public void DeletePhoto(int photoId)
         {
         lock (_padlock)
            {
            BatchPhoto existing;
            // An unknown id does nothing. Otherwise every photo positioned after the removed one
            // moves up one place and gets a new PhotoModified stamp, so its changed position is
            // picked up by GetPhotos.
            if (_batchPhotos.TryGetValue(photoId, out existing))
               {
               _batchPhotos.Remove(photoId);
               foreach (var photo in _batchPhotos.Values)
                  {
                  if (photo.Position > existing.Position)
                     {
                     photo.Position--;
                     photo.Modified = GetNextPhotoModified();
                     }
                  }

               _photosDelete.Add(photoId);
               }
            }
         }

		public double GetAltOffsetValue(int column)
         {
         return GetColumnHeader(column, "ALT_OFFSET_VALUE", 0.0);
         }

      public virtual BatchColumn GetColumn(int index)
         {
         lock (_padlock)
            {
            // The index refers to the array built by SetupColumns; an index outside it throws.
            return _batchColumns[index];
            }
         }

      public virtual BatchColumn GetColumnByName(string name)
         {
         lock (_padlock)
            {
            // Returns the first column with that display name, which may be a CustomName, or null
            // when none matches.
            return _batchColumns.FirstOrDefault(x => x.Name == name);
            }
         }

      public List<int> GetDeletedPhotos()
         {
         lock (_padlock)
            {
            return new List<int>(_photosDelete);
            }
         }

      // Delete all readings after and including row parameter
      public void DeleteAfterAndIncludingRow(int deleteAfterAndIncluding)
         {
			// Sub-batches are trimmed first. For the sub-batch holding the row, indexInSubBatch is
			// its size minus the row's local index. With sizes 4 and 4 and row 6, that gives 4 + 4
			// - 6 = 2, a local index of 2, so sub-batch 1 keeps two rows and any later sub-batches
			// are removed. With row 4 the local index is 0, so sub-batch 1 and everything after it
			// are removed.
			lock (_subBatchPadLock)
				{
				if (deleteAfterAndIncluding >= 0)
					{
					int rowCount = 0;

					int start = 0;
					for (int i=0; i<_subBatches.Count; i++)
						{
						if (rowCount + _subBatches[i].Batch.RowCount > deleteAfterAndIncluding)
							{
							int indexInSubBatch = rowCount + _subBatches[i].Batch.RowCount - deleteAfterAndIncluding;
							if (_subBatches[i].Batch.RowCount - indexInSubBatch > 0)
								{
								// Delete after this index
								_subBatches[i].Batch.DeleteAfterAndIncludingRow(_subBatches[i].Batch.RowCount - indexInSubBatch);
								start = i; // Start deleting sub batches from this index
								break;
								}
							else
								{
								start = i - 1; // Delete from the Previous sub batch, since the deleting position startd exactly at a new sub batch index
								break;
								}
							}

						rowCount += _subBatches[i].Batch.RowCount;
						}

					// Delete remaining sub batches
					for (int i=_subBatches.Count-1; i>start; i--)
						_subBatches.RemoveAt(i);
					}
				}

         // A negative row leaves both the sub-batches and the readings untouched.
         lock (_padlock)
            {
            if (deleteAfterAndIncluding >= 0)
               {
               _readerWriterLock.AcquireWriterLock(Timeout.Infinite);
               try
                  {
                  int lastRow = _state.RowCount;
                  for (int i = deleteAfterAndIncluding; i < lastRow; i++)
                     {
                     IBatchReading reading;
                     if (_batchReadings.TryGetValue(i, out reading))
                        {
                        _batchReadings.Remove(i);

                        // Remove returns false for a counted row, so only counted rows lower
                        // IncludedCount and _lastId; the next counted reading then reuses the
                        // freed Ids.
                        if (!_excludedReadings.Remove(i))
                           {
                           _includedCount--;
                           _lastId--;
                           }

                        _state.RowCount--;
                        }
                     }
                  }
               finally
                  {
                  _readerWriterLock.ReleaseWriterLock();
                  }
               }
            }
         }

      public IBatchReading GetIncludedReading(int index)
         {
         lock (_padlock)
            {
            _readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            try
               {
               int rowIdx = 0;
               int offset = 0;
               // Walks the sorted excluded rows, taking away the count of counted rows before each
               // one until the index falls short of the next gap. With rows 2 and 5 excluded and
               // index 3, the first step leaves 1 with the offset at 3, and the gap before row 5
               // is 2, so the result is row 3 + 1 = 4.
               for (; rowIdx < _excludedReadings.Count && index - (_excludedReadings.Keys[rowIdx] - offset) >= 0; rowIdx++)
                  {
                  index -= _excludedReadings.Keys[rowIdx] - offset;
                  offset = _excludedReadings.Keys[rowIdx] + 1;
                  }

               IBatchReading result;
               // Gives null when the mapped row does not exist, for example when the index is past
               // the last counted reading.
               if (_batchReadings.TryGetValue(offset + index, out result))
                  {
                  return result;
                  }
               else
                  {
                  return null;
                  }
               }
            finally
               {
               _readerWriterLock.ReleaseReaderLock();
               }
            }
         }

      public virtual bool GetLimitEnabled(int column, string limit)
         {
         string type;
         switch (limit)
            {
            case HighLimit:
               type = "HIGH_LIMIT_ENABLED";
               break;
            case Nominal:
               type = "NOMINAL_LIMIT_ENABLED";
               break;
            case LowLimit:
               type = "LOW_LIMIT_ENABLED";
               break;
            default:
               throw new Exception("Invalid column limit type");
            }
         // The flag is stored as the Base64 form of BitConverter's bool bytes, and the default is
         // encoded the same way, so a missing header decodes to false.
         return BitConverter.ToBoolean(Convert.FromBase64String(GetColumnHeader(column, type, Convert.ToBase64String(BitConverter.GetBytes(false)))), 0);
         }

      public virtual string[] GetLimitIds()
         {
         return Batch.GetDefaultLimitIds();
         }

      public virtual double GetLimitValue(int column, string limit)
         {
         string type;
         switch (limit)
            {
            case HighLimit:
               type = "HIGH_LIMIT_VALUE";
               break;
            case Nominal:
               type = "NOMINAL_LIMIT_VALUE";
               break;
            case LowLimit:
               type = "LOW_LIMIT_VALUE";
               break;
            default:
               throw new Exception("Invalid column limit type");
            }
         // The value is stored as the Base64 form of the double's bytes; a missing header decodes
         // to the encoded default of 0.
         return BitConverter.ToDouble(Convert.FromBase64String(GetColumnHeader(column, type, Convert.ToBase64String(BitConverter.GetBytes((double)0)))), 0);
         }

      public int GetNextLabelModified()
         {
         // Each counter is pre-incremented under _padlock, so the stamps it hands out rise by one
         // per call and are never 0, the value GetReadings and the Get methods below treat as
         // "everything".
         lock (_padlock)
            {
            return ++_state.LabelModified;
            }
         }

      public int GetNextPhotoModified()
         {
         lock (_padlock)
            {
            return ++_state.PhotoModified;
            }
         }

      public int GetNextReadingModified()
         {
         lock (_padlock)
            {
            return ++_state.ReadingModified;
            }
         }

		public double GetOffsetValue(int column)
         {
         return GetColumnHeader(column, "OFFSET_VALUE", 0.0);
         }

      public virtual string GetRawLimitName(string limit)
         {
         switch (limit)
            {
            case HighLimit:
               return AppResources.HighLimit;
            case Nominal:
               return AppResources.Nominal;
            case LowLimit:
               return AppResources.LowLimit;
            default:
               throw new Exception("Invalid column limit type");
            }
         }

      public virtual string GetCalculatedLimitName(string limit)
         {
         return GetRawLimitName(limit);
         }

      public IBatchReading GetReading(int rowIndex)
         {
         _readerWriterLock.AcquireReaderLock(Timeout.Infinite);
         try
            {
            // A missing row throws KeyNotFoundException from the dictionary rather than returning
            // null.
            return _batchReadings[rowIndex];
            }
         finally
            {
            _readerWriterLock.ReleaseReaderLock();
            }
         }

      public Dictionary<int, IBatchReading> GetReadings(int afterModified = 0)
         {
         var allReadings = GetAllReadings();
         // An afterModified of 0 returns the full snapshot. Any other value keeps only readings
         // stamped later than it, keyed by their rows.
         if (afterModified == 0)
            return allReadings;

         var readings = new Dictionary<int, IBatchReading>();
         foreach (var reading in allReadings)
            {
            if (reading.Value.Modified > afterModified)
               readings.Add(reading.Key, reading.Value);
            }
         return readings;
         }

      public SubBatch GetSubBatch(int i)
         {
         lock (_subBatchPadLock)
            {
            return _subBatches[i];
            }
         }

      public List<SubBatch> GetSubBatches()
         {
         lock (_subBatchPadLock)
            {
            // Returns a copy of the list, so callers can enumerate it while other threads add or
            // remove sub-batches; the SubBatch objects themselves are shared.
            return new List<SubBatch>(_subBatches);
            }
         }

		// Returns the sub batch that contains reading at row r
		public void GetSubBatchInfo(int readingRow, out int subBatchIndex, out int relativeIndex)
			{
			// Sums sub-batch sizes to find the one whose row range contains readingRow. With sizes
			// 5 and 5, row 7 gives index 1 and relative index 2. A row outside every sub-batch
			// leaves both outputs at -1.
			lock (_subBatchPadLock)
				{
				int currentIndex = 0;
				subBatchIndex = -1;
				relativeIndex = -1;
				for (int i = 0; i < _subBatches.Count; i++)
					{
					if (readingRow >= currentIndex && readingRow < currentIndex + _subBatches[i].Batch.RowCount)
						{
						subBatchIndex = i;
						relativeIndex = readingRow - currentIndex;
						return;
						}
					currentIndex += _subBatches[i].Batch.RowCount;
					}
				}
			}

		public virtual int[] GetMultiCollectColumnIndexes()
			{
			return GetVisibleColumnIndexes();
			}

      public int[] GetVisibleColumnIndexes()
         {
         var cols = new List<int>();
         // Visible ids that match no data column are dropped. For example, visible ids "b" and "x"
         // with data columns "a" and "b" give [1].
         for (int i = 0; i < this.VisibleColumnCount; i++)
            {
            var col = this.IndexOfDataColumn(this.VisibleColumns[i]);
            if (col != -1)
               cols.Add(col);
            }
         return cols.ToArray();
         }

      public virtual int[] GetSecondaryColumnsForCharts()
         {
         List<int> cols = new List<int>();
         return cols.ToArray();
         }

      public virtual int[] GetVisibleColumnIndexesForLimitsStatisticsCharts()
         {
         return GetVisibleColumnIndexes();
         }

      public virtual int IndexOfDataColumn(string columnId)
         {
         // Only the first ColumnCount entries are searched, so before SetupColumns runs every id
         // gives -1.
         for (int col = 0; col < ColumnCount; col++)
            {
            if (DataColumns[col].Id == columnId)
               {
               return col;
               }
            }

         return -1;
         }

      public virtual int IndexOfVisibleColumn(string columnId)
         {
         for (int col = 0; col < VisibleColumnCount; col++)
            {
            if (VisibleColumns[col] == columnId)
               {
               return col;
               }
            }

         return -1;
         }

      public virtual List<IBatchReport> NewReport(BatchReportConfig config)
         {
         return new List<IBatchReport>();
         }

      public virtual IBatchStatistics NewStatistics()
         {
         return new BaseBatchStatistics(this);
         }

      public int NextReadingNumber(int readingNumber)
         {
         // Without a grid, the result is always 0. In a grid the number wraps after the last cell:
         // with 3 rows by 4 columns, 12 is followed by 1. Passing 0 takes IncludedCount + 1
         // instead, so 5 counted readings give 6.
         if (this.BatchGridRows > 0 && this.BatchGridColumns > 0)
            {
            if (readingNumber == 0) // is unbased on last reading number, instead uses the number of readings
               {
               if (IncludedCount < this.BatchGridRows * this.BatchGridColumns)
                  return IncludedCount + 1;
               else
                  return 1;
               }

            if (readingNumber < this.BatchGridRows * this.BatchGridColumns)
               return readingNumber + 1;
            else
               return 1;
            }

         return 0;
         }

      public virtual LimitStatus[] OutsideLimitForHighlight(double[] values)
         {
         // Each value is checked against the limits of the column at the same index.
         LimitStatus[] status = new LimitStatus[values.Length];
         for (int i = 0; i < values.Length; i++)
            {
            status[i] = this.OutsideLimitForHighlight(i, values[i]);
            }

         return status;
         }

      /// <summary>
      /// With neither a high nor a low limit enabled, the result is Default. Otherwise the value
      /// counts as in specification unless a check below moves it out.
      /// </summary>
      public virtual LimitStatus OutsideLimitForHighlight(int column, double value)
         {
         // Both checks run, and the low-limit check comes last, so it decides the result when a
         // value is at once above the high limit and below the low limit. Comparisons go through
         // the column units' CompareStored on stored values.
         var units = GetColumn(column).GetUnits();
         // Assume in spec unless there are high and low limits
         var status = GetLimitEnabled(column, Batch.HighLimit) || GetLimitEnabled(column, Batch.LowLimit) ? LimitStatus.WithinSpecification : LimitStatus.Default;

         // Above high limit
         if (GetLimitEnabled(column, HighLimit) && units.CompareStored(value, GetLimitValue(column, HighLimit)) > 0)
            status = LimitStatus.AboveSpecification;
         // Below low limit
         if (GetLimitEnabled(column, LowLimit) && units.CompareStored(value, GetLimitValue(column, LowLimit)) < 0)
            status = LimitStatus.BelowSpecification;

         return status;
         }

      public void ReadingNumberToRowColumn(int number, out int row, out int column)
         {
         // Maps a one-based reading number to zero-based grid coordinates. Going Right with 4
         // columns, number 7 gives row 1 and column 2. Going Down with 3 rows, number 7 gives row
         // 0 and column 2.
         switch (this.BatchGridDirection)
            {
            case BatchGridDirections.Right:
               row = (number - 1) / this.BatchGridColumns;
               column = (number - 1) % this.BatchGridColumns;
               break;
            case BatchGridDirections.Down:
               row = (number - 1) % this.BatchGridRows;
               column = (number - 1) / this.BatchGridRows;
               break;
            default:
               throw new Exception("Invalid grid collection direction");
            }
         }

      public int RowColumnToReadingNumber(int row, int column)
         {
         // Inverse of ReadingNumberToRowColumn: going Right with 4 columns, row 1 and column 2
         // give 1 * 4 + 2 + 1 = 7.
         switch (this.BatchGridDirection)
            {
            case BatchGridDirections.Right:
               return row * this.BatchGridColumns + column + 1;
            case BatchGridDirections.Down:
               return column * this.BatchGridRows + row + 1; 
            default:
               throw new Exception("Invalid grid collection direction");
            }
         }

		// Create empty readings
		public void FillBatchUpToIncluded(Int32 readingNumber)
			{
			// Each appended row is all NaN and flagged IncludeInStats, which passes
			// ShouldIncrementId, so every row raises IncludedCount and the loop stops at
			// readingNumber.
			lock (this)
				{
				var unset = new double[ColumnCount];
				for (int i = 0; i < ColumnCount; i++)
					unset[i] = double.NaN;
				while (IncludedCount < readingNumber)
					AddReading(DateTime.Now, unset, BatchReadingFlags.IncludeInStats);
				}
			}

    public int RowOfReadingNumber(int readingNumber)
			{
			lock (_padlock)
				{
				_readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				try
					{
					// Linear scan over rows for the matching Id; a number that no reading carries
					// gives -1.
					for (int i = 0; i < RowCount; i++)
						{
						if (_batchReadings[i].Id == readingNumber)
							return i;
						}
					}
				finally
					{
					_readerWriterLock.ReleaseReaderLock();
					}
				}
			return -1;
			}

		public void SetAltOffsetValue(int column, double value)
         {
         SetColumnHeader(column, "ALT_OFFSET_VALUE", value);
         }

      public virtual void SetLimitEnabled(int column, string limit, bool value)
         {
         string type;
         switch (limit)
            {
            case HighLimit:
               type = "HIGH_LIMIT_ENABLED";
               break;
            case Nominal:
               type = "NOMINAL_LIMIT_ENABLED";
               break;
            case LowLimit:
               type = "LOW_LIMIT_ENABLED";
               break;
            default:
               throw new Exception("Invalid column limit type");
            }
         // Encoded the same way GetLimitEnabled decodes it; SetColumnHeader stores the value only
         // when it differs from the current one.
         var val = Convert.ToBase64String(BitConverter.GetBytes(value));
         SetColumnHeader(column, type, val);
         }

      public virtual void SetLimitValue(int column, string limit, double value)
         {
         string type;
         switch (limit)
            {
            case HighLimit:
               type = "HIGH_LIMIT_VALUE";
               break;
            case Nominal:
               type = "NOMINAL_LIMIT_VALUE";
               break;
            case LowLimit:
               type = "LOW_LIMIT_VALUE";
               break;
            default:
               throw new Exception("Invalid column limit type");
            }
         var val = Convert.ToBase64String(BitConverter.GetBytes(value));
         SetColumnHeader(column, type, val);
         }

		public void SetOffsetValue(int column, double value)
         {
         SetColumnHeader(column, "OFFSET_VALUE", value);
         }

      public void SetupColumns()
         {
         lock (_padlock)
            {
            // The cache is cleared first so DATA_COLUMNS is parsed afresh. Each column is then a
            // clone of the template that ColumnTypes holds under the info's TypeKey, so a key
            // missing from ColumnTypes throws KeyNotFoundException.
            this._dataColumnsCache = null;
            _batchColumns = new BatchColumn[DataColumns.Length];
            int i = 0;
            foreach (var columnInfo in DataColumns)
               {
               _batchColumns[i] = (BatchColumn)ColumnTypes[columnInfo.TypeKey].Clone();
               if (!string.IsNullOrEmpty(columnInfo.CustomName))
                  _batchColumns[i].Name = columnInfo.CustomName;
               i++;
               }
            }
         }

      public bool ShouldIncrementId(BatchReadingFlags flags)
         {
         // && binds before ||, so a reading counts when IncludeInStats is set, or when the batch
         // has a grid or a collect and GaugeExcluded is clear. Without a grid or a collect, flags
         // lacking IncludeInStats give false.
         return ((BatchGridColumns > 0 && BatchGridRows > 0) || HasCollect) && (flags & BatchReadingFlags.GaugeExcluded) !=	 BatchReadingFlags.GaugeExcluded || (flags & BatchReadingFlags.IncludeInStats) == BatchReadingFlags.IncludeInStats;
         }

      public virtual void ShowColumnsThatHaveData()
         {
         var readings = GetAllReadings();
         var dataColumns = DataColumns;
         var foundData = new bool[dataColumns.Length];

         // Marks a column once any reading has a non-NaN value in it, and stops scanning as soon
         // as every column is marked. The result goes through SortColumns and the VisibleColumns
         // setter, which writes the header.
         foreach (var reading in readings)
            {
            bool all = true;
            for (int i = 0; i < dataColumns.Length; i++)
               {
               foundData[i] = foundData[i] || !double.IsNaN(reading.Value[i]);
               all = all && foundData[i];
               }

            if (all)
               break;
            }

         var cols = new List<string>();
         for (int i = 0; i < dataColumns.Length; i++)
            {
            bool found = foundData[i];
            if (found)
               cols.Add(dataColumns[i].Id);
            }
         VisibleColumns = SortColumns(cols.ToArray());
         }

      public virtual string[] SortColumns(string[] columns)
         {
         return columns;
         }

      public void UpdateColumnsForReading(IBatchReading reading)
         {
         var dataColumns = DataColumns;
         var adding = new List<string>();
         for (int i = 0; i < dataColumns.Length; i++)
            {
            // Any column where this reading holds a value is added to the visible set; columns
            // already visible stay, and none are removed.
            if (!double.IsNaN(reading[i]))
               {
               adding.Add(dataColumns[i].Id);
               }
            }

         var visibleCols = new List<string>(VisibleColumns);
         foreach (var id in adding)
            {
            if (!visibleCols.Contains(id))
               {
               visibleCols.Add(id);
               }
            }
         VisibleColumns = SortColumns(visibleCols.ToArray());

         var collect = CollectState; // contains ReadingColumns
         // A fixed-batch collect stores column indexes. When they no longer match the visible
         // columns they are refreshed, and reassigning CollectState re-serialises it and regroups
         // the rows.
         if (collect != null && collect.Guid == FixedBatchGuid && !GetVisibleColumnIndexes().SequenceEqual(collect.ReadingColumns))
            {
            collect.ReadingColumns = GetVisibleColumnIndexes();
            CollectState = collect;
            }
         }

      public int GetLastIncluded(int row)
         {
         lock (_padlock)
            {
            _readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            try
               {
               int idx = 0;
               var offset = 0;
               int lastIncluded = 0;
               // Counts the counted rows before row by adding the gaps between excluded rows. With
               // rows 2 and 5 excluded and row 4, the gap before row 2 adds 2 with the offset at
               // 3, and the result is 2 + (4 - 3) = 3, that is rows 0, 1 and 3.
               for (; idx < _excludedReadings.Count && _excludedReadings.Keys[idx] < row; idx++)
                  {
                  lastIncluded += _excludedReadings.Keys[idx] - offset;
                  offset = _excludedReadings.Keys[idx] + 1;
                  }
               return lastIncluded + (row - offset);
               }
            finally
               {
               _readerWriterLock.ReleaseReaderLock();
               }
            }
         }

      public int GetIncludedReadingRow(int startRow, int offset)
         {
         lock (_padlock)
            {
            _readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            try
               {
               int row = startRow;
               // Counts counted rows from startRow until offset drops below zero, giving the row
               // of the zero-based offset-th counted reading. With rows counted, excluded, counted
               // and offset 1, the loop ends with row 3 and returns 2. Running out of rows gives
               // -1.
               while (row < RowCount && offset >= 0)
                  {
                  if (ShouldIncrementId(_batchReadings[row].Flags))
                     offset--;
                  row++;
                  }

               // Last Row
               if (offset == -1)
                  return row - 1;
               else
                  return -1;
               }
            finally
               {
               _readerWriterLock.ReleaseReaderLock();
               }
            }
         }

      #endregion Special

      #region Internal Methods

      internal void ClearDeletedPhotos()
         {
         lock (_padlock)
            {
            _photosDelete.Clear();
            }
         }

      internal Dictionary<ColumnHeaderTuple, BatchColumnHeader> GetColumnHeaders(int afterModified = 0)
         {
         // An afterModified of 0 returns every column header, since stamps start at 1. The header
         // objects are shared, not copied.
         var headers = new Dictionary<ColumnHeaderTuple, BatchColumnHeader>();
			lock (_padlock)
				{
				foreach (var header in _batchColumnHeaders)
					{
					if (header.Value.Modified > afterModified)
						headers[header.Key] = header.Value;
					}
				}
         return headers;
         }

		internal Dictionary<String, BatchHeader> GetHeaders(Int32 afterModified = 0)
			{
			Dictionary<String, BatchHeader> headers = new Dictionary<String, BatchHeader>();
			lock (_padlock)
				{
				foreach (var header in _batchHeaders)
					{
					if (header.Value.Modified > afterModified)
						headers[header.Key] = header.Value;
					}
				}

			return headers;
			}

      internal Dictionary<string, BatchLabel> GetLabels(int afterModified = 0)
         {
         var labels = new Dictionary<string, BatchLabel>();
			lock (_padlock)
				{
				foreach (var label in _batchLabels)
					{
					if (label.Value.Modified > afterModified)
						labels[label.Key] = label.Value;
					}
				}

         return labels;
         }

      internal Dictionary<int, BatchPhoto> GetPhotos(int afterModified = 0)
         {
         var photos = new Dictionary<int, BatchPhoto>();
			lock (_padlock)
				{
				foreach (var photo in _batchPhotos)
					{
					if (photo.Value.Modified > afterModified)
						photos[photo.Key] = photo.Value;
					}
				}

         return photos;
         }

      internal void SetUpdatedColumnHeaders(Dictionary<ColumnHeaderTuple, BatchColumnHeader> batchColumnHeaders)
         {
         lock (_padlock)
            {
            foreach (var columnHeader in batchColumnHeaders)
               {
               _batchColumnHeaders[columnHeader.Key] = columnHeader.Value;
               // The counter is raised to the highest incoming stamp, so later local changes get
               // stamps above everything merged in.
               _state.ColumnHeaderModified = Math.Max(_state.ColumnHeaderModified, columnHeader.Value.Modified);
               }
            }
         }

      internal void SetUpdatedFullRefresh(int value)
         {
         lock (_padlock)
            {
            _state.FullRefreshCounter = value;
            }
         }

      internal void SetUpdatedHeaders(Dictionary<string, BatchHeader> batchHeaders)
			{
			lock (_padlock)
				{
				foreach (var header in batchHeaders)
					{
					_batchHeaders[header.Key] = header.Value;
					_state.HeaderModified = Math.Max(_state.HeaderModified, header.Value.Modified);
					}
				// The parsed caches come from headers, so they are reset here to force the next
				// read to use the merged values.
				_dataColumnsCache = null;
				_visibleColumnsCache = null;
				_collectCache = null;
				}
			}

      internal void SetUpdatedLabels(Dictionary<string, BatchLabel> batchLabels)
         {
         lock (_padlock)
            {
            foreach (var label in batchLabels)
               {
               _batchLabels[label.Key] = label.Value;
               _state.LabelModified = Math.Max(_state.LabelModified, label.Value.Modified);
               }
            }
         }

      internal void SetUpdatedPhotos(Dictionary<int, BatchPhoto> batchPhotos, bool fullRefresh)
         {
         lock (_padlock)
            {
            // A full refresh drops all local photos before merging. _photoMaxId moves past the
            // highest incoming key, so AddPhoto does not reuse a merged key.
            if (fullRefresh)
               _batchPhotos.Clear();
            foreach (var photo in batchPhotos)
               {
               _batchPhotos[photo.Key] = photo.Value;
               _state.PhotoModified = Math.Max(_state.PhotoModified, photo.Value.Modified);
               _photoMaxId = Math.Max(_photoMaxId, photo.Key + 1);
               }
            }
         }

      internal int SetUpdatedReadings(Dictionary<int, IBatchReading> batchReadings, bool fullRefresh)
			{
			lock (_padlock)
				{
				_readerWriterLock.AcquireWriterLock(Timeout.Infinite);
				try
					{
					// A full refresh empties the rows, the excluded set and both counts before
					// merging. Each incoming reading then moves in or out of the excluded set to
					// match its flags, and RowCount grows to cover the highest incoming row.
					if (fullRefresh)
						{
						_excludedReadings.Clear();
						_batchReadings.Clear();
						_state.RowCount = 0;
						_includedCount = 0;
						}
					foreach (var reading in batchReadings)
						{
						bool alreadyExcluded = _excludedReadings.ContainsKey(reading.Key);
						if (ShouldIncrementId(reading.Value.Flags) && alreadyExcluded)
							_excludedReadings.Remove(reading.Key);
						if (!ShouldIncrementId(reading.Value.Flags) && !alreadyExcluded)
							_excludedReadings.Add(reading.Key, true);
						_batchReadings[reading.Key] = reading.Value;
						_state.ReadingModified = Math.Max(_state.ReadingModified, reading.Value.Modified);
						_state.RowCount = Math.Max(_state.RowCount, reading.Key + 1);
						}
					}
				finally
					{
					_readerWriterLock.ReleaseWriterLock();
					}

				// After merging, every counted reading is numbered again from 1, and the date
				// range is rebuilt from those readings. IncludedCount and _lastId then follow the
				// final number; with 4 counted readings, IncludedCount is 4 and _lastId is 5.
				int readingId = 1;
				_readerWriterLock.AcquireReaderLock(Timeout.Infinite);
				try
					{
					_fromDate = DateTime.MaxValue;
					_toDate = DateTime.MinValue;
					foreach (var reading in _batchReadings.Values)
						{
						if (ShouldIncrementId(reading.Flags))
							{
							reading.Id = readingId++;
							UpdateDateRange(reading);
							}
						}
					_includedCount = readingId - 1;
					}
				finally
					{
					_readerWriterLock.ReleaseReaderLock();
					}
				_lastId = readingId;

				return _state.RowCount;
				}
			}

      internal void UpdateReadingId()
         {
         lock (_padlock)
            {
            // Same renumbering as the second half of SetUpdatedReadings, without merging; the Ids,
            // date range, IncludedCount and _lastId are all rebuilt from the stored readings.
            int readingId = 1;
            _readerWriterLock.AcquireReaderLock(Timeout.Infinite);
            try
               {
               _fromDate = DateTime.MaxValue;
               _toDate = DateTime.MinValue;
               foreach (var reading in _batchReadings.Values)
                  {
                  if (ShouldIncrementId(reading.Flags))
                     {
                     reading.Id = readingId++;
                     UpdateDateRange(reading);
                     }
                  }
               _includedCount = readingId - 1;
               }
            finally
               {
               _readerWriterLock.ReleaseReaderLock();
               }
            _lastId = readingId;
            }
         }
      #endregion Internal Methods

      #region Protected Methods

      public string GetLabel(string description)
         {
         lock (_padlock)
            {
            BatchLabel label;
            // Labels are keyed by description; an unknown description gives an empty string.
            if (_batchLabels.TryGetValue(description, out label))
               return label.Value;
            return "";
            }
         }

      protected string GetColumnHeader(int column, string headerId, string defaultValue)
         {
         lock (_padlock)
            {
            var tuple = new ColumnHeaderTuple(column, headerId);
            BatchColumnHeader header;
            if (_batchColumnHeaders.TryGetValue(tuple, out header))
               return header.Value;
            else
               return defaultValue;
            }
         }

      protected double GetColumnHeader(int column, string headerId, double defaultValue)
         {
         // The default is encoded the same way as stored values, so both paths are decoded by the
         // same BitConverter call.
         return BitConverter.ToDouble(Convert.FromBase64String(GetColumnHeader(column, headerId, Convert.ToBase64String(BitConverter.GetBytes(defaultValue)))), 0);
         }

      protected string GetHeader(string batchHeaderType, string defaultValue)
         {
         lock (_padlock)
            {
            BatchHeader header;
            if (_batchHeaders.TryGetValue(batchHeaderType, out header))
               return header.Value;
            else
               return defaultValue;
            }
         }

      protected bool GetHeader(string batchHeaderType, bool defaultValue)
         {
         lock (_padlock)
            {
            // A stored value that does not parse as a boolean is swallowed by the catch, and the
            // default is returned.
            try
               {
               BatchHeader header;
               if (_batchHeaders.TryGetValue(batchHeaderType, out header))
                  return Convert.ToBoolean(header.Value, CultureInfo.InvariantCulture);
               }
            catch
               { }
            return defaultValue;
            }
         }

      protected int GetHeader(string batchHeaderType, int defaultValue)
         {
         lock (_padlock)
            {
            try
               {
               BatchHeader header;
               if (_batchHeaders.TryGetValue(batchHeaderType, out header))
                  return Convert.ToInt32(header.Value, CultureInfo.InvariantCulture);
               }
            catch
               { }
            return defaultValue;
            }
         }

      protected long GetHeader(string batchHeaderType, long defaultValue)
         {
         lock (_padlock)
            {
            try
               {
               BatchHeader header;
               if (_batchHeaders.TryGetValue(batchHeaderType, out header))
                  return Convert.ToInt64(header.Value, CultureInfo.InvariantCulture);
               }
            catch
               { }
            return defaultValue;
            }
         }

      protected void ResetState()
      {
          // Only the counters and RowCount go back to zero; the reading, header, label and photo
          // dictionaries are left as they are.
          _state = new StateStruct();
      }

      protected double GetHeader(string batchHeaderType, double defaultValue)
         {
         lock (_padlock)
            {
            try
               {
               BatchHeader header;
               if (_batchHeaders.TryGetValue(batchHeaderType, out header))
                  return BitConverter.ToDouble(Convert.FromBase64String(header.Value), 0);
               }
            catch
               { }
            return defaultValue;
            }
         }

      protected DateTime GetHeader(string batchHeaderType, DateTime defaultValue)
         {
         // A DateTime travels as its ToBinary long, so a missing header returns the default date
         // unchanged.
         return DateTime.FromBinary(GetHeader(batchHeaderType, defaultValue.ToBinary()));
         }

      protected bool HasHeader(string header)
         {
         lock (_padlock)
            {
            return _batchHeaders.ContainsKey(header);
            }
         }

      protected void SetColumnHeader(int column, string headerId, string value)
         {
         lock (_padlock)
            {
            var key = new ColumnHeaderTuple(column, headerId);
            BatchColumnHeader header;
            // Writing an unchanged value neither replaces the header nor raises
            // ColumnHeaderModified, so GetColumnHeaders does not return it again.
            if (!_batchColumnHeaders.TryGetValue(key, out header) || header.Value != value)
               {
               _batchColumnHeaders[key] = new BatchColumnHeader(value, ++_state.ColumnHeaderModified);
               }
            }
         }

      protected void SetColumnHeader(int column, string headerId, double value)
         {
         SetColumnHeader(column, headerId, Convert.ToBase64String(BitConverter.GetBytes(value)));
         }

      protected void SetHeader(string batchHeaderType, string value)
         {
         lock (_padlock)
            {
            BatchHeader header;
            // Same rule as for column headers: only a new or changed value gets a fresh
            // HeaderModified stamp.
            if (!_batchHeaders.TryGetValue(batchHeaderType, out header) || header.Value != value)
               {
               _batchHeaders[batchHeaderType] = new BatchHeader(value, ++_state.HeaderModified);
               }
            }
         }

      protected void SetHeader(string batchHeaderType, bool value)
         {
         lock (_padlock)
            {
            BatchHeader header;
            // Compares parsed values, so "True" and "true" count as the same and do not raise the
            // counter.
            if (!_batchHeaders.TryGetValue(batchHeaderType, out header) || Convert.ToBoolean(header.Value) != value)
               {
               _batchHeaders[batchHeaderType] = new BatchHeader(value.ToString(CultureInfo.InvariantCulture), ++_state.HeaderModified);
               }
            }
         }

      protected void SetHeader(string batchHeaderType, int value)
         {
         lock (_padlock)
            {
            BatchHeader header;
            if (!_batchHeaders.TryGetValue(batchHeaderType, out header) || Convert.ToInt32(header.Value) != value)
               {
               _batchHeaders[batchHeaderType] = new BatchHeader(value.ToString(CultureInfo.InvariantCulture), ++_state.HeaderModified);
               }
            }
         }

      protected void SetHeader(string batchHeaderType, double value)
         {
         lock (_padlock)
            {
            BatchHeader header;
            // Compared by encoded form, that is by the exact bit pattern of the double.
            var doubleString = Convert.ToBase64String(BitConverter.GetBytes(value));
            if (!_batchHeaders.TryGetValue(batchHeaderType, out header) || header.Value != doubleString)
               {
               _batchHeaders[batchHeaderType] = new BatchHeader(doubleString, ++_state.HeaderModified);
               }
            }
         }

		protected void SetHeader(string batchHeaderType, Int64 value)
			{
         lock (_padlock)
            {
            BatchHeader header;
            if (!_batchHeaders.TryGetValue(batchHeaderType, out header) || Convert.ToInt64(header.Value) != value)
               {
               _batchHeaders[batchHeaderType] = new BatchHeader(value.ToString(CultureInfo.InvariantCulture), ++_state.HeaderModified);
               }
            }
         }

      protected void SetHeader(string batchHeaderType, DateTime value)
         {
         // Dates are stored through the long overload as ToBinary values, the form GetHeader
         // decodes.
         SetHeader(batchHeaderType, value.ToBinary());
         }

      protected void UpdateDateRange(IBatchReading reading)
         {
         lock (_padlock)
            {
            // Readings without a time never move the range.
            if (reading.HasTime)
               {
               if (_fromDate > reading.Time)
                  {
                  _fromDate = reading.Time;
                  }
               if (_toDate < reading.Time)
                  {
                  _toDate = reading.Time;
                  }
               }
            }
         }

		private Dictionary<Int32, IBatchReading> GetAllReadings()
			{
			// Copies the dictionary under the reader lock, so callers can iterate the snapshot
			// without holding the lock; the reading objects are shared.
			_readerWriterLock.AcquireReaderLock(Timeout.Infinite);
			try
				{
				return new Dictionary<Int32, IBatchReading>(_batchReadings);
				}
			finally
				{
				_readerWriterLock.ReleaseReaderLock();
				}
			}

      #endregion Protected Methods

      #region Nested Types

      /// <summary>
      /// Changed in place through _state under _padlock; State and LastSyncState hand out copies,
      /// since it is a value type.
      /// </summary>
      public struct StateStruct
         {
         public int ColumnHeaderModified;
         public int FullRefreshCounter;
         public int HeaderModified;
         public int LabelModified;
         public int PhotoModified;
         public int ReadingModified;
         public int RowCount;
			public int SubBatchCount;
			public int SubBatchFirstSize;

         public static bool operator !=(StateStruct c1, StateStruct c2)
            {
            // ValueType.Equals compares every field, so two snapshots are equal only when all
            // counters and counts match.
            return !(c1.Equals(c2));
            }

         public static bool operator ==(StateStruct c1, StateStruct c2)
            {
            return c1.Equals(c2);
            }

         public override bool Equals(object obj)
            {
            return base.Equals(obj);
            }

         public override int GetHashCode()
            {
            return base.GetHashCode();
            }
         } // struct

		/// <summary>
		/// A half-open range: ProjectName is supported and EndBatchInformation is not.
		/// </summary>
		public virtual bool SupportsDetail(DetailRows detail)
			{
			return (int)detail >= (int)DetailRows.ProjectName && (int)detail < (int)DetailRows.EndBatchInformation;
			}

		public virtual string GetDetailName(DetailRows detail)
			{
			// Label rows show the project's label descriptions, and the other rows show resource
			// strings. Unlisted rows give an empty string.
			switch (detail)
				{
				case DetailRows.ProjectName:
					return AppResources.Project;
				case DetailRows.BatchName:
					return AppResources.Batch;
				case DetailRows.ProjectPath:
					return AppResources.Path;
				case DetailRows.GaugeType:
					return AppResources.GaugeType;
				case DetailRows.GaugePCBSerialNumber:
					return AppResources.GaugePCBSerialNumber;
				case DetailRows.GaugeSerialNumber:
					return AppResources.GaugeSerialNumber;
				case DetailRows.GaugeUserId:
					return AppResources.GaugeUserId;
				case DetailRows.BatchNameInGauge:
					return AppResources.BatchNameInGauge;
				case DetailRows.CreatedDate:
					return AppResources.CreatedDate;
				case DetailRows.FirstReadingDate:
					return AppResources.FirstReadingDate;
				case DetailRows.LastReadingDate:
					return AppResources.LastReadingDate;
				case DetailRows.ProjectLabelOne:
					return this.Project.GetLabel(0)?.Description ?? "";
            case DetailRows.ProjectLabelTwo:
					return this.Project.GetLabel(1)?.Description ?? "";
            case DetailRows.ProjectLabelThree:
					return this.Project.GetLabel(2)?.Description ?? "";
            case DetailRows.BatchLabelOne:
					return this.Project.GetBatchLabel(0)?.Description ?? "";
            case DetailRows.BatchLabelTwo:
					return this.Project.GetBatchLabel(1)?.Description ?? "";
            case DetailRows.BatchLabelThree:
					return this.Project.GetBatchLabel(2)?.Description ?? "";
            case DetailRows.BatchLabelFour:
					return this.Project.GetBatchLabel(3)?.Description ?? "";
            case DetailRows.BatchLabelFive:
					return this.Project.GetBatchLabel(4)?.Description ?? "";
				case DetailRows.UpdateDate:
					return AppResources.UpdatedDate;
				}
			return "";
			}

		public virtual string GetDetailValue(DetailRows detail, bool showUnits, bool showIndicator, bool justDate = false)
			{
			// The first and last reading dates are empty when the batch has no date and time or no
			// counted readings. Batch label rows look up this batch's label stored under the
			// project's label description.
			switch (detail)
				{
				case DetailRows.ProjectName:
					return Project.Name;
				case DetailRows.BatchName:
					return Name;
				case DetailRows.ProjectPath:
					return Project.IsDummy?"": PathInProject;
				case DetailRows.GaugeType:
					return GaugeType;
				case DetailRows.GaugePCBSerialNumber:
					return GaugePCBId;
				case DetailRows.GaugeSerialNumber:
					return GaugeId;
				case DetailRows.GaugeUserId:
					return GaugeUserId;
				case DetailRows.BatchNameInGauge:
					return OriginalId;
				case DetailRows.CreatedDate:
					return justDate ? DateTimeHelper.SafeToShortDateString(CreatedDate) : DateTimeHelper.SafeToString(CreatedDate);
				case DetailRows.FirstReadingDate:
					return !HasDateTime || IncludedCount <= 0 ? "" : justDate ? DateTimeHelper.SafeToShortDateString(FromDate) : DateTimeHelper.SafeToString(FromDate);
				case DetailRows.LastReadingDate:
					return !HasDateTime || IncludedCount <= 0 ? "" : justDate ? DateTimeHelper.SafeToShortDateString(ToDate) : DateTimeHelper.SafeToString(ToDate);
				case DetailRows.ProjectLabelOne:
					return Project.GetLabel(0)?.Value ?? "";
				case DetailRows.ProjectLabelTwo:
					return Project.GetLabel(1)?.Value ?? "";
				case DetailRows.ProjectLabelThree:
					return Project.GetLabel(2)?.Value ?? "";
				case DetailRows.BatchLabelOne:
					return Project.GetBatchLabel(0) == null ? "" : GetLabel(Project.GetBatchLabel(0).Description);
				case DetailRows.BatchLabelTwo:
					return Project.GetBatchLabel(1) == null ? "" : GetLabel(Project.GetBatchLabel(1).Description);
				case DetailRows.BatchLabelThree:
					return Project.GetBatchLabel(2) == null ? "" : GetLabel(Project.GetBatchLabel(2).Description);
				case DetailRows.BatchLabelFour:
					return Project.GetBatchLabel(3) == null ? "" : GetLabel(Project.GetBatchLabel(3).Description);
				case DetailRows.BatchLabelFive:
					return Project.GetBatchLabel(4) == null ? "" : GetLabel(Project.GetBatchLabel(4).Description);
				case DetailRows.UpdateDate:
					return justDate ? DateTimeHelper.SafeToShortDateString(UpdatedDate) : DateTimeHelper.SafeToString(UpdatedDate);
				}
			return "";
			}

		public void ValidateCollect()
			{
			// Rewrites only the derived headers from the current CollectState. It leaves COLLECT
			// itself and the sub-batches untouched, and with no collect it clears the derived
			// headers but not COLLECT.
			var collect = CollectState;
			if (collect != null)
				{
				SetHeader("HAS_COLLECT", true.ToString(CultureInfo.InvariantCulture));
				SetHeader("COLLECT_NAME", collect.Name);
				SetHeader("COLLECT_COUNT", collect.ReadingCount.ToString(CultureInfo.InvariantCulture));
				SetHeader("COLLECT_PROMPT", collect.Prompt.ToString(CultureInfo.InvariantCulture));
				SetHeader("COLLECT_NEW_BATCH", collect.BatchPerSet.ToString(CultureInfo.InvariantCulture));
				}
			else
				{
				SetHeader("HAS_COLLECT", false.ToString(CultureInfo.InvariantCulture));
				SetHeader("COLLECT_NAME", "");
				SetHeader("COLLECT_COUNT", 0.ToString(CultureInfo.InvariantCulture));
				SetHeader("COLLECT_PROMPT", false.ToString(CultureInfo.InvariantCulture));
				SetHeader("COLLECT_NEW_BATCH", false.ToString(CultureInfo.InvariantCulture));
				}
			}

			public virtual int[] GetDefaultSecondaryReadings(int maxSecondary)
			{
			// Starts with maxSecondary slots set to -1 and fills slot i - 1 with column i while i
			// stays below the array length. With 4 columns and maxSecondary 3, the result is [1,
			// 2, -1].
			var array = Enumerable.Repeat(-1, maxSecondary).ToArray();

			for (var i=1; i < ColumnCount; i++)
				{
				if (i < array.Length)
					array[i - 1] = i;
				}
			return array;
			}

		#endregion Nested Types
		#endregion Methods
		}
	}
