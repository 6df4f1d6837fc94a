/*
 * Keeps a Project's labels, batch labels and header values in step with its SQLite file. Each of
 * the three tables has a MODIFIED column. Loads read only rows newer than the project's State
 * marks and raise the matching LastSyncState marks. Saves write items picked by the LastSyncState
 * marks and raise those marks too. Create builds the schema for a new file. LoadAndSave first adds
 * the HEADER table to older files, then loads and optionally saves inside one transaction. Batch
 * label options are stored as a BinaryFormatter blob and read back through a binder that accepts
 * only string lists and strings.
 */
using TalriZa.Helpers;
using TalriZa.Model;
using SQLitePCL.pretty;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace TalriZa.Services
{
    public class ProjectSync : BaseSync<Project>
    {
        /// <summary>
        /// Dummy projects are never synced and always give false. The base always receives 65535
        /// rather than the flags passed in.
        /// </summary>
        public override bool Sync(Project source, bool createIfNotExist = false, bool fullRefresh = false, bool canSave = true, int flags = 65535)
        {
            if (!source.IsDummy)
            {
                if (createIfNotExist)
                {
                    // Directory.CreateDirectory does nothing for folders that already exist, so
                    // repeated calls are harmless.
                    Directory.CreateDirectory(Path.GetDirectoryName(source.SqliteFilePath));
                    Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(source.SqliteFilePath), "Reports"));
                    Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(source.SqliteFilePath), "Documents"));
                }

                return base.Sync(source, createIfNotExist, fullRefresh, canSave, 65535);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds all three tables and their MODIFIED indexes, then writes the project's current
        /// in-memory items, all in one transaction.
        /// </summary>
        protected override void Create()
        {
            Connection.RunInTransaction((dbt) =>
            {
                CreateModified(dbt);

                dbt.Execute("CREATE TABLE PROJECT_LABELS(ID INTEGER PRIMARY KEY, DESCRIPTION BLOB, VALUE BLOB, ENABLED BOOLEAN, MODIFIED INTEGER)");
                dbt.Execute("CREATE INDEX IDX_PROJECT_LABELS_MODIFIED ON PROJECT_LABELS (MODIFIED)");

                dbt.Execute("CREATE TABLE BATCH_LABELS (ID INTEGER PRIMARY KEY, DESCRIPTION BLOB, TYPE INTEGER, OPTIONS BLOB, ENABLED BOOLEAN, MODIFIED INTEGER)");
                dbt.Execute("CREATE INDEX IDX_BATCH_LABELS_MODIFIED ON BATCH_LABELS (MODIFIED)");

                dbt.Execute("CREATE TABLE HEADER (ID VARCHAR(32) PRIMARY KEY, VALUE BLOB, MODIFIED INTEGER)");
                dbt.Execute("CREATE INDEX IDX_HEADER_MODIFIED ON HEADER (MODIFIED)");

                SaveItems(dbt);
            });
        }

        /// <summary>
        /// Matches any schema object with that name, ignoring case, and stops at the first row
        /// found.
        /// </summary>
        private bool DoesTableExists(SQLitePCL.pretty.IDatabaseConnection dbt, string tableName)
        {
            foreach (var res in dbt.Query("SELECT name FROM sqlite_master WHERE name=? COLLATE NOCASE", new object[] { tableName }))
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Runs before LoadHeader in the same transaction, so files made before HEADER existed get
        /// the table before it is queried.
        /// </summary>
        private void UpdateDatabase(SQLitePCL.pretty.IDatabaseConnection dbt)
        {
            if (!DoesTableExists(dbt, "HEADER"))
            {
                dbt.Execute("CREATE TABLE HEADER (ID VARCHAR(32) PRIMARY KEY, VALUE BLOB, MODIFIED INTEGER)");
                dbt.Execute("CREATE INDEX IDX_HEADER_MODIFIED ON HEADER (MODIFIED)");

            }


        }

        /// <summary>
        /// didSave is set inside the transaction lambda. It stays false when canSave is false.
        /// </summary>
        protected override bool LoadAndSave(bool fullRefresh, bool canSave, int flags)
        {
            bool didSave = false;

            Connection.RunInTransaction((dbt) =>
            {
                UpdateDatabase(dbt);

                LoadItems(dbt, fullRefresh);
                if (canSave)
                {
                    didSave = SaveItems(dbt);
                }
            });

            return didSave;
        }

        protected void LoadItems(SQLitePCL.pretty.IDatabaseConnection dbt, bool fullRefresh)
        {

            LoadProjectLabels(dbt);
            LoadBatchLabels(dbt);
            LoadHeader(dbt);

        }

        /// <summary>
        /// The result is whether LastSyncState compares unequal after the three saves, that is,
        /// whether a save raised any of its marks.
        /// </summary>
        protected bool SaveItems(SQLitePCL.pretty.IDatabaseConnection dbt)
        {
            var saveState = Source.LastSyncState;
            SaveProjectLabels(dbt);
            SaveBatchLabels(dbt);
            SaveHeader(dbt);
            return (Source.LastSyncState != saveState);
        }

        protected void LoadHeader(SQLitePCL.pretty.IDatabaseConnection dbt)
        {
            var l = new Dictionary<string, ProjectHeader>();
            // For example, with a mark of 5 and rows at 4, 7 and 9, only 7 and 9 are read and the
            // mark becomes 9.
            var e = dbt.Query("SELECT ID, VALUE, MODIFIED FROM HEADER WHERE (MODIFIED > ?)", new object[] { Source.State.HeaderModified });
            var state = Source.LastSyncState;
            foreach (var row in e)
            {
                l[row[0].ToString()] = new ProjectHeader(row[1].ToString(), row[2].ToInt());
                state.HeaderModified = System.Math.Max(state.HeaderModified, row[2].ToInt());
            }
            Source.LastSyncState = state;
            Source.SetUpdatedHeaders(l);
        }
        private void LoadBatchLabels(SQLitePCL.pretty.IDatabaseConnection dbt)
        {
            var modified = Source.LastSyncState;
            var l = new Dictionary<int, ProjectBatchLabel>();
            var e = dbt.Query("SELECT ID, DESCRIPTION, TYPE, OPTIONS, ENABLED, MODIFIED FROM BATCH_LABELS WHERE (MODIFIED > ?)", new object[] { Source.State.BatchLabelModified });
            foreach (var row in e)
            {
                var i = row[0].ToInt();
                // The options need to bedeserialized not only because a list, but because we may need to start using encrypted data for passwords, etc..
                // We return the options as blob, then use ReadBytes to get it into a buffer to deserialize.
                List<string> options;
                // ID is an INTEGER PRIMARY KEY, which SQLite uses as the rowid, so it can address
                // the OPTIONS blob directly. The blob is opened read-only.
                using (var s = dbt.OpenBlob(row[3].ColumnInfo, row[0].ToInt64(), false))
                {
                    BinaryFormatter b = new BinaryFormatter();
                    // Any type in the stream other than a string list or string makes the binder
                    // throw, and the exception leaves this method.
                    b.Binder = new OptionsBinder();
                    options = (List<string>)b.Deserialize(s);
                }
                // The stored TYPE integer is cast to the enum without a range check.
                l[i] = new ProjectBatchLabel(row[1].ToString(), (ProjectBatchLabelType)row[2].ToInt(), options, row[4].ToBool(), row[5].ToInt());
                modified.BatchLabelModified = System.Math.Max(modified.BatchLabelModified, row[5].ToInt());
            }
            Source.LastSyncState = modified;
            Source.SetUpdatedBatchLabels(l);
        }

        private void LoadProjectLabels(SQLitePCL.pretty.IDatabaseConnection dbt)
        {
            var modified = Source.LastSyncState;
            var l = new Dictionary<int, ProjectLabel>();
            var e = dbt.Query("SELECT ID, DESCRIPTION, VALUE, ENABLED, MODIFIED FROM PROJECT_LABELS WHERE (MODIFIED > ?)", new object[] { Source.State.LabelModified });
            foreach (var row in e)
            {
                var i = row[0].ToInt();
                l[i] = new ProjectLabel(row[1].ToString(), row[2].ToString(), row[3].ToBool(), row[4].ToInt());
                modified.LabelModified = System.Math.Max(modified.LabelModified, row[4].ToInt());
            }
            Source.LastSyncState = modified;
            Source.SetUpdatedLabels(l);
        }

        protected void SaveHeader(SQLitePCL.pretty.IDatabaseConnection dbt)
        {
            var state = Source.LastSyncState;
            var l = Source.GetHeaders(state.HeaderModified);
            // INSERT OR REPLACE overwrites any row with the same ID, so a re-saved header replaces
            // the old one.
            var s = dbt.PrepareStatement("INSERT OR REPLACE INTO HEADER (ID, VALUE, MODIFIED) VALUES (?,?,?)");
            foreach (var item in l)
            {
                state.HeaderModified = System.Math.Max(state.HeaderModified, item.Value.Modified);
                s.Execute(item.Key, item.Value.Value, item.Value.Modified);
            }
            Source.LastSyncState = state;
        }

        private void SaveBatchLabels(SQLitePCL.pretty.IDatabaseConnection dbt)
        {
            var state = Source.LastSyncState;
            var l = Source.GetBatchLabels(state.BatchLabelModified);
            var s = dbt.PrepareStatement("INSERT OR REPLACE INTO BATCH_LABELS (ID, DESCRIPTION, TYPE, OPTIONS, ENABLED, MODIFIED) VALUES (?,?,?,?,?,?)");
            foreach (var item in l)
            {
                state.BatchLabelModified = System.Math.Max(state.BatchLabelModified, item.Value.Modified);
                // Handle Options by serializing the List<string>.  This prepares it to be encrypted later, or to support images.
                byte[] buffer;
                using (var s2 = new MemoryStream())
                {
                    BinaryFormatter b = new BinaryFormatter();
                    // The whole option list becomes one byte array, written with the row in the
                    // same statement.
                    b.Serialize(s2, item.Value.Options);
                    buffer = s2.ToArray();
                }

                s.Execute(item.Key, item.Value.Description, (int)item.Value.LabelType, buffer, item.Value.Enabled, item.Value.Modified);
            }
            Source.LastSyncState = state;
        }

        private void SaveProjectLabels(SQLitePCL.pretty.IDatabaseConnection dbt)
        {
            var state = Source.LastSyncState;
            var l = Source.GetLabels(state.LabelModified);
            var s = dbt.PrepareStatement("INSERT OR REPLACE INTO PROJECT_LABELS (ID, DESCRIPTION, VALUE, ENABLED, MODIFIED) VALUES (?,?,?,?,?)");
            foreach (var item in l)
            {
                state.LabelModified = System.Math.Max(state.LabelModified, item.Value.Modified);
                s.Execute(item.Key, item.Value.Description, item.Value.Value, item.Value.Enabled, item.Value.Modified);
            }
            Source.LastSyncState = state;
        }

        // Only the list of option strings may be read back from a stored label.
        private sealed class OptionsBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the name in the stream through its assembly-qualified form, and accepts
            /// only List&lt;string&gt; or string.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType(typeName + ", " + assemblyName);
                if (type == typeof(List<string>) || type == typeof(string))
                {
                    return type;
                }
                throw new SerializationException("Unexpected type in label options: " + typeName);
            }
        }
    }

}
