/*
 * Keeps a Batch (Source) and a SQLite file in step through incremental load and save driven by
 * MODIFIED watermarks. LoadAndSave runs one transaction: UpdateDatabase adds missing tables and
 * columns, LoadItems pulls rows whose MODIFIED exceeds a watermark, then SaveItems writes items
 * whose Modified exceeds the watermarks in LastSyncState. Each helper reads LastSyncState into a
 * local, raises one watermark to the highest MODIFIED it saw, and assigns it back, so later
 * helpers see the change. A full-refresh counter kept in the database forces photos, readings and
 * sub batches to reload from zero when it differs from the last value seen; deleting photos bumps
 * it. Flags choose the direction and the sections, and a save that drops readings or photos leads
 * to a vacuum after commit.
 */
using TalriZa.Model;
using SQLitePCL.pretty;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TalriZa.Services
{
    /// <summary>
    /// batch to database synchronisation
    /// </summary>
    public class BatchSync : BaseSync<Batch>
    {
        /// <summary>
        /// Bit flags: Load and Save pick the direction, the other six bits pick sections. All sets
        /// all eight bits, so AllLoad is 0xFF &amp; ~0x02 = 0xFD (everything but Save) and AllSave
        /// is 0xFF &amp; ~0x01 = 0xFE (everything but Load).
        /// </summary>
        [Flags]
        public enum Flags
        {
            Load = 0x01,
            Save = 0x02,
            Header = 0x04,
            ColumnHeader = 0x08,
            Label = 0x10,
            Photos = 0x20,
            Readings = 0x40,
            SubBatches = 0x80,

            All = 0xFF,
            AllLoad = All & ~Save,
            AllSave = All & ~Load
        }

        /// <summary>
        /// Result of SaveItems; LoadAndSave vacuums only on SavedVacuumRequired and reports a
        /// change for anything other than NoChange.
        /// </summary>
        public enum SaveStatus
        {
            NoChange,
            Saved,
            SavedVacuumRequired
        }

        /// <summary>
        /// Compares the database's full-refresh counter with the one last recorded and stores the
        /// new value at once, so a second call in the same sync returns false. A true result is
        /// ORed into the fullRefresh passed to LoadItems.
        /// </summary>
        protected bool CheckRefresh(IDatabaseConnection dbt)
        {
            Batch.StateStruct nowState = Source.LastSyncState;

            int fullRefresh = GetFullRefresh(dbt);
            bool hasRefresh = nowState.FullRefreshCounter != fullRefresh;
            nowState.FullRefreshCounter = fullRefresh;
            Source.LastSyncState = nowState;

            return hasRefresh;
        }

        /// <summary>
        /// Reads column headers changed since the watermark in Source.State, keyed by (COLUMN, ID),
        /// and raises ColumnHeaderModified in LastSyncState to the highest MODIFIED read; with
        /// watermark 3 and rows at 5 and 9 it ends at 9. An empty result leaves the watermark
        /// unchanged and hands Source an empty dictionary.
        /// </summary>
        protected void LoadColumnHeader(IDatabaseConnection dbt)
        {
            Dictionary<ColumnHeaderTuple, BatchColumnHeader> updatedColumnHeaders = new Dictionary<ColumnHeaderTuple, BatchColumnHeader>();
            IEnumerable<IReadOnlyList<IResultSetValue>> results = dbt.Query("SELECT COLUMN, ID, VALUE, MODIFIED FROM COLUMN_HEADER WHERE (MODIFIED > ?)", Source.State.ColumnHeaderModified);
            Batch.StateStruct nowState = Source.LastSyncState;
            foreach (IReadOnlyList<IResultSetValue> row in results)
            {
                updatedColumnHeaders[new ColumnHeaderTuple(row[0].ToInt(), row[1].ToString())] = new BatchColumnHeader(row[2].ToString(), row[3].ToInt());
                nowState.ColumnHeaderModified = Math.Max(nowState.ColumnHeaderModified, row[3].ToInt());
            }
            Source.LastSyncState = nowState;
            Source.SetUpdatedColumnHeaders(updatedColumnHeaders);
        }

        /// <summary>
        /// Same pattern as LoadColumnHeader for the HEADER table, keyed by ID and tracked through
        /// HeaderModified.
        /// </summary>
        protected void LoadHeader(IDatabaseConnection dbt)
        {
            Dictionary<string, BatchHeader> updatedHeaders = new Dictionary<string, BatchHeader>();
            IEnumerable<IReadOnlyList<IResultSetValue>> results = dbt.Query("SELECT ID, VALUE, MODIFIED FROM HEADER WHERE (MODIFIED > ?)", Source.State.HeaderModified);
            Batch.StateStruct nowState = Source.LastSyncState;
            foreach (IReadOnlyList<IResultSetValue> row in results)
            {
                updatedHeaders[row[0].ToString()] = new BatchHeader(row[1].ToString(), row[2].ToInt());
                nowState.HeaderModified = Math.Max(nowState.HeaderModified, row[2].ToInt());
            }
            Source.LastSyncState = nowState;
            Source.SetUpdatedHeaders(updatedHeaders);

        }

        /// <summary>
        /// Does nothing unless the Load bit is set. Headers, column headers and labels always load
        /// incrementally; photos, readings and sub batches take fullRefresh and reload from zero
        /// when it is true.
        /// </summary>
        protected void LoadItems(IDatabaseConnection dbt, bool fullRefresh, Flags flags)
        {
            if (!flags.HasFlag(Flags.Load))
                return;

            // Read once before any section loads, then handed to Source only after all requested
            // sections have been applied.
            int nowFullRefresh = GetFullRefresh(dbt);

            if (flags.HasFlag(Flags.Header))
            {
                LoadHeader(dbt);
            }
            if (flags.HasFlag(Flags.ColumnHeader))
            {
                LoadColumnHeader(dbt);
            }
            if (flags.HasFlag(Flags.Label))
            {
                LoadLabels(dbt);
            }
            if (flags.HasFlag(Flags.Photos))
            {
                LoadPhotos(dbt, fullRefresh);
            }
            if (flags.HasFlag(Flags.Readings))
            {
                LoadReadings(dbt, fullRefresh);
            }
            if (flags.HasFlag(Flags.SubBatches))
            {
                LoadSubBatches(dbt, fullRefresh);
            }
            Source.SetUpdatedFullRefresh(nowFullRefresh);
        }

        /// <summary>
        /// Labels are keyed by their DESCRIPTION text; a later row with the same description
        /// replaces the earlier one in the dictionary.
        /// </summary>
        protected void LoadLabels(IDatabaseConnection dbt)
        {
            Dictionary<string, BatchLabel> updatedLabels = new Dictionary<string, BatchLabel>();
            IEnumerable<IReadOnlyList<IResultSetValue>> results = dbt.Query("SELECT DESCRIPTION, VALUE, MODIFIED FROM LABELS WHERE (MODIFIED > ?)", Source.State.LabelModified);
            Batch.StateStruct nowState = Source.LastSyncState;
            foreach (IReadOnlyList<IResultSetValue> row in results)
            {
                var label = row[0].ToString();
                updatedLabels[label] = new BatchLabel(row[1].ToString(), row[2].ToInt());
                nowState.LabelModified = Math.Max(nowState.LabelModified, row[2].ToInt());
            }
            Source.LastSyncState = nowState;
            Source.SetUpdatedLabels(updatedLabels);
        }

        /// <summary>
        /// On a full refresh the filter becomes MODIFIED &gt; 0, so every photo is returned, and
        /// SetUpdatedPhotos is told the set is complete rather than a delta.
        /// </summary>
        protected void LoadPhotos(IDatabaseConnection dbt, bool fullRefresh)
        {
            Dictionary<int, BatchPhoto> updatedPhotos = new Dictionary<int, BatchPhoto>();
            IEnumerable<IReadOnlyList<IResultSetValue>> results = dbt.Query("SELECT ID, DESCRIPTION, COMMENT, IMAGE, POSITION, MODIFIED FROM PHOTOS WHERE (MODIFIED > ?)",
                fullRefresh ? 0 : Source.State.PhotoModified);
            Batch.StateStruct nowState = Source.LastSyncState;
            foreach (IReadOnlyList<IResultSetValue> row in results)
            {
                int id = row[0].ToInt();
                // The IMAGE blob is copied into its own array before the row is consumed.
                byte[] value = row[3].ToBlob().ToArray();
                updatedPhotos[id] = new BatchPhoto(value, row[1].ToString(), row[2].ToString(), row[4].ToInt(), row[5].ToInt());
                nowState.PhotoModified = Math.Max(nowState.PhotoModified, row[5].ToInt());
            }
            Source.LastSyncState = nowState;
            Source.SetUpdatedPhotos(updatedPhotos, fullRefresh);
        }

        /// <summary>
        /// Builds the SELECT from Source.ColumnCount, so the table must already have VALUE0 up to
        /// VALUE(n-1), which UpdateDatabase ensures earlier in the same transaction.
        /// </summary>
        protected virtual void LoadReadings(IDatabaseConnection dbt, bool fullRefresh)
        {
            Dictionary<int, IBatchReading> updatedReadings = new Dictionary<int, IBatchReading>();

            int fromModified;
            if (fullRefresh)
                fromModified = 0;
            else
                fromModified = Source.State.ReadingModified;

            string columns = string.Empty;
            Batch.StateStruct nowState;
            for (int i = 0; i < Source.ColumnCount; i++)
            {
                // Each pass adds its own leading comma, so ColumnCount 2 gives ", VALUE0, VALUE1",
                // appended after LATITUDE; the value columns therefore start at result index 9.
                columns += ", VALUE" + i.ToString(CultureInfo.InvariantCulture);
            }
            IEnumerable<IReadOnlyList<IResultSetValue>> results = dbt.Query("SELECT ROW, TIME, HASTIME, FLAGS, MODIFIED, COMMENT, TYPE, LONGITUDE, LATITUDE " + columns + " FROM READINGS WHERE(MODIFIED > ?) ORDER BY ROW", fromModified);
            nowState = Source.LastSyncState;
            foreach (IReadOnlyList<IResultSetValue> row in results)
            {
                var index = row[0].ToInt();
                // The FLAGS and MODIFIED columns are needed to allocate the reading; the other
                // fields are filled in afterwards.
                var reading = Source.AllocateReading((BatchReadingFlags)row[3].ToInt(), row[4].ToInt());
                reading.HasTime = row[2].ToBool();
                // TIME is parsed only when HASTIME is set and accepts text with or without seven
                // fractional digits, the first matching what SaveReadings writes; on a parse
                // failure Time keeps whatever AllocateReading gave it.
                if (reading.HasTime && DateTime.TryParseExact(row[1].ToString(), new[] { "yyyy-MM-dd HH:mm:ss.fffffff", "yyyy-MM-dd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
                {
                    reading.Time = dt;
                }
                reading.Comment = row[5].ToString();
                reading.Type = row[6].ToString();
                // SQL NULL coordinates become NaN, since these columns may be NULL in rows written
                // before UpdateDatabase added them.
                reading.Longitude = row[7].SQLiteType == SQLiteType.Null ? double.NaN : row[7].ToDouble();
                reading.Latitude = row[8].SQLiteType == SQLiteType.Null ? double.NaN : row[8].ToDouble();
                for (int i = 0; i < Source.ColumnCount; i++)
                {
                    // A missing or NULL value cell is stored as a NaN SQLite value, so every
                    // column slot of the reading is set.
                    if (row[i + 9] == null || row[i + 9].SQLiteType == SQLiteType.Null)
                    {
                        reading.SetRaw(i, double.NaN.ToSQLiteValue());
                    }
                    else
                    {
                        reading.SetRaw(i, row[i + 9]);
                    }
                }
                updatedReadings[index] = reading;
                nowState.ReadingModified = Math.Max(nowState.ReadingModified, row[4].ToInt());
            }

            // Source is updated only when rows arrived or a full refresh was asked for; a full
            // refresh with no rows still passes the empty dictionary, and Source's returned count
            // becomes the synced RowCount.
            if (updatedReadings.Count > 0 || fullRefresh)
            {
                nowState.RowCount = Source.SetUpdatedReadings(updatedReadings, fullRefresh);
            }
            Source.LastSyncState = nowState;
        }

        /// <summary>
        /// Runs only on a full refresh and reads every sub batch row. Each one starts where the
        /// last ended: COUNT values 3 and 4 give start positions 0 and 3 and a total of 7.
        /// </summary>
        protected void LoadSubBatches(IDatabaseConnection dbt, bool fullRefresh)
        {
            if (fullRefresh)
            {
                IEnumerable<IReadOnlyList<IResultSetValue>> results = dbt.Query("SELECT ID, DESCRIPTION, COUNT FROM SUB_BATCHES");
                var pos = 0;
                foreach (IReadOnlyList<IResultSetValue> row in results)
                {
                    var editCount = row[2].ToInt();
                    Source.AddSubBatch(row[1].ToString(), pos, editCount);
                    pos += editCount;
                }
                // When the stored counts add up to something other than IncludedCount, and the
                // batch has collect or multi-collect, the sub batches are rebuilt and written
                // straight back; a total of 0 never triggers this.
                if (pos > 0 && pos != Source.IncludedCount)
                {
                    if (Source.HasCollect || Source.HasMultiCollect)
                    {
                        Source.RebuildSubBatches();
                        SaveSubBatches(dbt);
                    }
                }
                // Records the current sub batch shape so SaveSubBatches later sees no difference
                // and does not rewrite the table again.
                Batch.StateStruct nowState = Source.LastSyncState;
                nowState.SubBatchCount = Source.SubBatchCount;
                nowState.SubBatchFirstSize = Source.SubBatchFirstSize;
                Source.LastSyncState = nowState;
            }
        }

        /// <summary>
        /// The non-short-circuit | makes CheckRefresh run even when fullRefresh is already true, so
        /// the counter is always recorded. The int flags are cast to BatchSync.Flags.
        /// </summary>
        protected override bool LoadAndSave(bool fullRefresh, bool canSave, int flags)
        {
            SaveStatus didSave = SaveStatus.NoChange;
            Connection.RunInTransaction(dbt =>
            {
                UpdateDatabase(dbt);
                LoadItems(dbt, fullRefresh | CheckRefresh(dbt), (BatchSync.Flags)flags);
                if (canSave)
                {
                    didSave = SaveItems(dbt, (BatchSync.Flags)flags);
                }
            });
            // The vacuum runs after RunInTransaction returns, because SQLite cannot VACUUM inside
            // a transaction.
            if (didSave == SaveStatus.SavedVacuumRequired)
            {
                Vacuum(Connection);
            }
            return didSave != SaveStatus.NoChange;
        }

        /// <summary>
        /// Creates the whole schema in one transaction, records the batch's full type name in
        /// BATCH_TYPE, then writes the current content with SaveItems. The MODIFIED indexes serve
        /// the "MODIFIED &gt; ?" filters used by every load.
        /// </summary>
        protected override void Create()
        {
            Connection.RunInTransaction(dbt =>
            {
                CreateModified(dbt);
                dbt.Execute("CREATE TABLE BATCH_TYPE (" +
                    "CLASS_NAME VARCHAR(256) PRIMARY KEY)");
                dbt.Execute("INSERT INTO BATCH_TYPE (CLASS_NAME) VALUES (?)", TypeHelper.GetFullName(Source.GetType()));
                dbt.Execute("CREATE TABLE HEADER (" +
                    "ID VARCHAR(32) PRIMARY KEY," +
                    "VALUE BLOB," +
                    "MODIFIED INTEGER)");
                dbt.Execute("CREATE INDEX IDX_HEADER_MODIFIED ON HEADER (MODIFIED)");
                dbt.Execute("CREATE TABLE COLUMN_HEADER (" +
                    "COLUMN INTEGER," +
                    "ID VARCHAR(32)," +
                    "VALUE BLOB," +
                    "MODIFIED INTEGER," +
                    "PRIMARY KEY(COLUMN, ID))");
                dbt.Execute("CREATE INDEX IDX_COLUMN_HEADER_MODIFIED ON COLUMN_HEADER (MODIFIED)");
                dbt.Execute("CREATE TABLE LABELS (" +
                    "DESCRIPTION BLOB PRIMARY KEY," +
                    "VALUE BLOB," +
                    "MODIFIED INTEGER)");
                dbt.Execute("CREATE INDEX LABELS_MODIFIED ON LABELS (MODIFIED)");
                // Joins one typed column per reading column; ColumnCount 2 gives "VALUE0 T,VALUE1
                // T", where T is Source.ReadingDataType.
                string columns = string.Empty;
                for (int i = 0; i < Source.ColumnCount; i++)
                {
                    if (columns != string.Empty)
                        columns += ",";
                    columns += "VALUE" + i.ToString(CultureInfo.InvariantCulture) + " " + Source.ReadingDataType;
                }
                dbt.Execute("CREATE TABLE READINGS (" +
                    "ROW INTEGER PRIMARY KEY," +
                    "TIME DATETIME," +
                    "HASTIME INTEGER," +
                    "FLAGS INTEGER," +
                    "MODIFIED INTEGER," +
                    "COMMENT BLOB," +
                    "TYPE VARCHAR(5), " + columns + ", LONGITUDE REAL, LATITUDE REAL)");
                dbt.Execute("CREATE INDEX IDX_READINGS_MODIFIED ON READINGS (MODIFIED)");
                dbt.Execute("CREATE TABLE PHOTOS(" +
                    "ID INTEGER PRIMARY KEY," +
                    "DESCRIPTION VARCHAR(255)," +
                    "COMMENT BLOB," +
                    "IMAGE BLOB," +
                    "POSITION INTEGER," +
                    "MODIFIED INTEGER" +
                    ")");
                dbt.Execute("CREATE INDEX IDX_PHOTOS_MODIFIED ON PHOTOS (MODIFIED)");
                dbt.Execute("CREATE TABLE SUB_BATCHES (" +
                    "ID INTEGER PRIMARY KEY," +
                    "DESCRIPTION VARCHAR(255)," +
                    "COUNT INTEGER)");
                // Flags.All includes Save, which is the only direction bit SaveItems checks.
                SaveItems(dbt, Flags.All);
            });
        }

        /// <summary>
        /// If Source now holds fewer readings than the last synced count, rows at or beyond the new
        /// count are deleted: last 10, now 7 removes ROW 7, 8 and 9. It returns Source.RowCount,
        /// which SaveItems compares with the synced count.
        /// </summary>
        protected virtual int DeleteExcessRows(IDatabaseConnection dbt)
        {
            Batch.StateStruct nowState = Source.LastSyncState;

            int editRows = Source.RowCount;
            // SUB_BATCHES is cleared as well because its counts describe the old row range;
            // SaveSubBatches then sees the count change and writes it again.
            if (editRows < nowState.RowCount)
            {
                // changed reading count
                dbt.Execute("DELETE FROM SUB_BATCHES");
                // delete out of range readings
                dbt.Execute("DELETE FROM READINGS WHERE ROW >= ?", editRows);
            }
            return editRows;
        }

        /// <summary>
        /// Writes each reading Source reports as changed since the ReadingModified watermark,
        /// replacing any row with the same ROW key, and raises the watermark to the newest Modified
        /// written.
        /// </summary>
        public void SaveReadings(IDatabaseConnection dbt)
        {
            Batch.StateStruct nowState = Source.LastSyncState;
            Dictionary<int, IBatchReading> updatedReadings = Source.GetReadings(nowState.ReadingModified);
            string columns = string.Empty;
            string parameters = string.Empty;
            // The i == 0 test puts a leading comma on the first item, so ColumnCount 2 yields
            // ",VALUE0 ,VALUE1 " and ",?,?" to follow the nine fixed columns and placeholders.
            for (int i = 0; i < Source.ColumnCount; i++)
            {
                if (columns != string.Empty || i == 0)
                    columns += ",";
                columns += "VALUE" + i.ToString(CultureInfo.InvariantCulture) + " ";
                if (parameters != string.Empty || i == 0)
                    parameters += ",";
                parameters += "?";
            }
            var rowStatement = dbt.PrepareStatement("INSERT OR REPLACE INTO READINGS (ROW, TIME, HASTIME, FLAGS, MODIFIED, COMMENT, TYPE, LONGITUDE, LATITUDE" + columns +
                                                    ") VALUES (?,?,?,?,?,?,?,?,?" + parameters + ")");
            // One array is reused for every row: the nine fixed fields in the order of the
            // statement, then one raw value per column.
            object[] values = new object[9 + Source.ColumnCount];

            foreach (KeyValuePair<int, IBatchReading> row in updatedReadings)
            {
                nowState.ReadingModified = Math.Max(nowState.ReadingModified, row.Value.Modified);
                values[0] = row.Key;
                // TIME is always written as text with seven fractional digits, even when HasTime
                // is false, and HASTIME tells the loader whether to read it.
                values[1] = row.Value.Time.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
                values[2] = row.Value.HasTime;
                values[3] = (int)row.Value.Flags;
                values[4] = row.Value.Modified;
                values[5] = row.Value.Comment;
                values[6] = row.Value.Type;
                values[7] = row.Value.Longitude;
                values[8] = row.Value.Latitude;

                for (int i = 0; i < Source.ColumnCount; i++)
                {
                    object p = row.Value.GetRaw(i);
                    values[9 + i] = p;
                }
                rowStatement.Execute(values);
            }
            Source.LastSyncState = nowState;
        }

        /// <summary>
        /// Saves the sub batches. only runs this routine when they have actually changed.
        /// </summary>
        /// <param name="dbt">The database connection</param>
        protected void SaveSubBatches(IDatabaseConnection dbt)
        {
            // Compares against LastSyncState before SaveItems updates RowCount, so a shrink or
            // growth in readings also forces a rewrite.
            Batch.StateStruct nowState = Source.LastSyncState;

            if (nowState.RowCount != Source.RowCount ||
                nowState.SubBatchCount != Source.SubBatchCount ||
                nowState.SubBatchFirstSize != Source.SubBatchFirstSize)
            {
                List<SubBatch> itemDescriptions = Source.GetSubBatches();

                dbt.Execute("DELETE FROM SUB_BATCHES");
                var itemStatement = dbt.PrepareStatement("INSERT OR REPLACE INTO SUB_BATCHES (ID, DESCRIPTION, COUNT) VALUES (?,?,?)");
                for (int i = 0; i < itemDescriptions.Count; i++)
                {
                    // The ID is the list index, and COUNT is the size of each sub batch, which
                    // LoadSubBatches adds up to rebuild start positions.
                    itemStatement.Execute(i, itemDescriptions[i].Name, itemDescriptions[i].Batch.RowCount);
                }

                //
                // updates state once only!
                //
                nowState.SubBatchCount = Source.SubBatchCount;
                nowState.SubBatchFirstSize = Source.SubBatchFirstSize;
                Source.LastSyncState = nowState;
            }
        }

        /// <summary>
        /// Does nothing without the Save bit. prevState is a snapshot taken before any section
        /// writes, used at the end to decide what to report.
        /// </summary>
        protected SaveStatus SaveItems(IDatabaseConnection dbt, Flags flags)
        {
            if (!flags.HasFlag(Flags.Save))
                return SaveStatus.NoChange;

            Batch.StateStruct prevState = Source.LastSyncState;
            if (flags.HasFlag(Flags.Header))
            {
                SaveHeader(dbt);
            }
            if (flags.HasFlag(Flags.ColumnHeader))
            {
                SaveColumnHeader(dbt);
            }
            if (flags.HasFlag(Flags.Label))
            {
                SaveLabels(dbt);
            }
            if (flags.HasFlag(Flags.Photos))
            {
                SavePhotos(dbt);
            }
            if (flags.HasFlag(Flags.Readings))
            {
                SaveReadings(dbt);
            }

            // Runs whether or not the Readings bit is set, and before SaveSubBatches so a cleared
            // SUB_BATCHES table is written again in the same pass.
            int rows = DeleteExcessRows(dbt);

            if (flags.HasFlag(Flags.SubBatches))
            {
                SaveSubBatches(dbt);
            }
            // A change in reading count is recorded; with last 10 and now 7 the count becomes 7
            // and a vacuum is requested, while growth from 10 to 12 records 12 and carries on to
            // the checks below.
            if (rows != Source.LastSyncState.RowCount)
            {
                bool deleted = rows < Source.LastSyncState.RowCount;
                Batch.StateStruct nowState = Source.LastSyncState;
                nowState.RowCount = rows;
                Source.LastSyncState = nowState;
                if (deleted)
                    return SaveStatus.SavedVacuumRequired;
            }
            // A moved counter means SavePhotos deleted photos, which also frees space worth a
            // vacuum.
            if (Source.LastSyncState.FullRefreshCounter != prevState.FullRefreshCounter)
            {
                return SaveStatus.SavedVacuumRequired;
            }
            // Any raised watermark or changed sub batch shape makes the state differ from the
            // snapshot and counts as Saved.
            if (Source.LastSyncState == prevState)
                return SaveStatus.NoChange;
            else
                return SaveStatus.Saved;
        }

        /// <summary>
        /// Upserts each column header changed since the watermark, keyed by (COLUMN, ID), and
        /// raises ColumnHeaderModified to the newest Modified written.
        /// </summary>
        protected void SaveColumnHeader(IDatabaseConnection dbt)
        {
            Batch.StateStruct nowState = Source.LastSyncState;
            Dictionary<ColumnHeaderTuple, BatchColumnHeader> updatedColumnHeaders = Source.GetColumnHeaders(nowState.ColumnHeaderModified);
            var columnHeaderStatement = dbt.PrepareStatement("INSERT OR REPLACE INTO COLUMN_HEADER (COLUMN, ID, VALUE, MODIFIED) VALUES (?,?,?,?)");
            foreach (KeyValuePair<ColumnHeaderTuple, BatchColumnHeader> row in updatedColumnHeaders)
            {
                nowState.ColumnHeaderModified = Math.Max(nowState.ColumnHeaderModified, row.Value.Modified);
                columnHeaderStatement.Execute(row.Key.Column, row.Key.Description, row.Value.Value, row.Value.Modified);
            }
            Source.LastSyncState = nowState;
        }

        /// <summary>
        /// Same upsert-and-raise pattern for HEADER, keyed by ID.
        /// </summary>
        protected void SaveHeader(IDatabaseConnection dbt)
        {
            Batch.StateStruct nowState = Source.LastSyncState;
            Dictionary<string, BatchHeader> updatedHeaders = Source.GetHeaders(nowState.HeaderModified);
            var headerStatement = dbt.PrepareStatement("INSERT OR REPLACE INTO HEADER (ID, VALUE, MODIFIED) VALUES (?,?,?)");
            foreach (KeyValuePair<string, BatchHeader> row in updatedHeaders)
            {
                nowState.HeaderModified = Math.Max(nowState.HeaderModified, row.Value.Modified);
                headerStatement.Execute(row.Key, row.Value.Value, row.Value.Modified);
            }
            Source.LastSyncState = nowState;
        }

        /// <summary>
        /// Same upsert-and-raise pattern for LABELS, keyed by DESCRIPTION.
        /// </summary>
        protected void SaveLabels(IDatabaseConnection dbt)
        {
            Batch.StateStruct nowState = Source.LastSyncState;
            Dictionary<string, BatchLabel> updatedLabels = Source.GetLabels(nowState.LabelModified);
            var labelStatement = dbt.PrepareStatement("INSERT OR REPLACE INTO LABELS (DESCRIPTION, VALUE, MODIFIED) VALUES (?,?,?)");
            foreach (KeyValuePair<string, BatchLabel> row in updatedLabels)
            {
                nowState.LabelModified = Math.Max(nowState.LabelModified, row.Value.Modified);
                labelStatement.Execute(row.Key, row.Value.Value, row.Value.Modified);
            }
            Source.LastSyncState = nowState;
        }

        /// <summary>
        /// Upserts changed photos, then removes deleted IDs. A deletion cannot be seen through
        /// MODIFIED, so the database counter is bumped to make other readers reload every photo.
        /// </summary>
        protected void SavePhotos(IDatabaseConnection dbt)
        {
            Batch.StateStruct nowState = Source.LastSyncState;
            Dictionary<int, BatchPhoto> updatedPhotos = Source.GetPhotos(nowState.PhotoModified);
            var photoStatement = dbt.PrepareStatement("INSERT OR REPLACE INTO PHOTOS (ID, DESCRIPTION, COMMENT, IMAGE, POSITION, MODIFIED) VALUES (?,?,?,?,?,?)");
            foreach (KeyValuePair<int, BatchPhoto> row in updatedPhotos)
            {
                nowState.PhotoModified = Math.Max(nowState.PhotoModified, row.Value.Modified);
                photoStatement.Execute(row.Key, row.Value.Name, row.Value.Comment, row.Value.Image, row.Value.Position, row.Value.Modified);
            }
            List<int> deletedPhotos = Source.GetDeletedPhotos();
            if (deletedPhotos.Count > 0)
            {
                var photoDeleteStatement = dbt.PrepareStatement("DELETE FROM PHOTOS WHERE ID = ?");
                foreach (int delete in deletedPhotos)
                    photoDeleteStatement.Execute(delete);
                IncrementFullRefresh(dbt);
                // The new counter is stored in this instance's state, so its own next CheckRefresh
                // does not treat the deletion as a foreign refresh.
                nowState.FullRefreshCounter = GetFullRefresh(dbt);
                Source.ClearDeletedPhotos();
            }
            Source.LastSyncState = nowState;
        }

        //
        // below is for database update to new version
        //
        private bool DoesColumnExists(IDatabaseConnection dbt, string tableName, string column)
        {
            // The table name is inlined as a quoted literal with single quotes doubled, and null
            // becomes an empty name. Index 1 of each table_info row is the column name, compared
            // without regard to case.
            foreach (IReadOnlyList<IResultSetValue> info in dbt.Query("PRAGMA table_info('" + (tableName ?? string.Empty).Replace("'", "''") + "')"))
            {
                if (string.Compare(info[1].ToString(), column, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        private bool DoesTableExists(IDatabaseConnection dbt, string tableName)
        {
            // Any matching row means the name exists; the comparison is case-insensitive.
            foreach (IReadOnlyList<IResultSetValue> info in dbt.Query("SELECT name FROM sqlite_master WHERE name=? COLLATE NOCASE", tableName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Brings an existing file up to the schema Create builds by adding SUB_BATCHES, LONGITUDE,
        /// LATITUDE and any missing VALUEn columns. It only adds and never drops, so it can run on
        /// every sync.
        /// </summary>
        private void UpdateDatabase(IDatabaseConnection dbt)
        {
            if (!DoesTableExists(dbt, "SUB_BATCHES"))
            {
                dbt.Execute("CREATE TABLE SUB_BATCHES (ID INTEGER PRIMARY KEY, DESCRIPTION VARCHAR(255), COUNT INTEGER)");
            }
            if (!DoesColumnExists(dbt, "READINGS", "LONGITUDE"))
            {
                dbt.Execute("ALTER TABLE READINGS ADD COLUMN LONGITUDE REAL");
            }
            if (!DoesColumnExists(dbt, "READINGS", "LATITUDE"))
            {
                dbt.Execute("ALTER TABLE READINGS ADD COLUMN LATITUDE REAL");
            }
            List<string> values = new List<string>();
            foreach (IReadOnlyList<IResultSetValue> info in dbt.Query("PRAGMA table_info(READINGS)"))
            {
                values.Add(info[1].ToString());
            }
            for (int i = 0; i < Source.ColumnCount; i++)
            {
                // Names are upper-cased before comparing; with ColumnCount 3 and only VALUE0 and
                // VALUE1 present, VALUE2 is added with the batch's reading data type.
                if (values.Find(x => x.ToUpper() == "VALUE" + i.ToString(CultureInfo.InvariantCulture)) == null)
                {
                    dbt.Execute(string.Format("ALTER TABLE READINGS ADD COLUMN VALUE{0} {1}", i, Source.ReadingDataType));
                }
            }
        }
    }
}
