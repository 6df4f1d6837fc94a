/*
 * Synchronises a Message's headers with a SQLite HEADER table. LoadAndSave works inside one
 * transaction. It checks whether the database's full-refresh counter has moved, then loads rows
 * newer than the last seen MODIFIED value, or all rows on a full refresh. If saving is allowed, it
 * writes headers changed since that mark and deletes removed ones. A delete bumps the full-refresh
 * counter, so other instances whose recorded counter differs reload everything, and the save then
 * asks for a vacuum once the transaction ends.
 */
using TalriZa.Helpers;
using TalriZa.Model;
using SQLitePCL.pretty;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TalriZa.Services
{
    public class MessageSync : BaseSync<Message>
    {
        [Flags]
        public enum Flags
        {
            All = 0xFF,
        }

        public enum SaveStatus
        {
            NoChange,
            Saved,
            SavedVacuumRequired,
        }

        public MessageSync() : base()
        {
        }

        /// <summary>
        /// Compares the counter stored in the database with the one last recorded in LastSyncState
        /// and records the new value. For example, a stored 4 against a recorded 3 returns true and
        /// forces a full refresh.
        /// </summary>
        protected bool CheckRefresh(IDatabaseConnection dbt)
        {
            Message.StateStruct state = Source.LastSyncState;
            int newHeader = GetFullRefresh(dbt);
            bool refresh = state.FullRefreshCounter != newHeader;

            state.FullRefreshCounter = newHeader;
            Source.LastSyncState = state;

            return refresh;
        }

        protected override void Create()
        {
            DatabaseConnection.RunInTransaction(
                Connection,
                (dbt) =>
                {
                    CreateModified(dbt);
                   
                    DatabaseConnection.Execute(dbt,
                        $"CREATE TABLE HEADER (ID INTEGER PRIMARY KEY, NOTE_DATE DATE, NOTE_VALUE BLOB, MODIFIED INTEGER)");
                    DatabaseConnection.Execute(dbt,
                        $"CREATE INDEX IDX_HEADER_MODIFIED ON HEADER (MODIFIED)");

                }
            );
        }

        protected override bool LoadAndSave(bool fullRefresh, bool canSave, int flags)
        {
            SaveStatus didSave = SaveStatus.NoChange;
            DatabaseConnection.RunInTransaction(
                Connection,
                (dbt) =>
                {
                    // The non-short-circuit | makes CheckRefresh run even when fullRefresh is
                    // already true, so the recorded counter is always brought up to date.
                    var refresh = fullRefresh | CheckRefresh(dbt);
                    LoadItems(dbt, refresh, (Flags)flags);
                    if (canSave)
                    {
                        didSave = SaveItems(dbt, (Flags)flags);
                    }
                }
            );

            // The vacuum runs after the transaction has finished, because SQLite cannot VACUUM
            // inside a transaction.
            if (didSave == SaveStatus.SavedVacuumRequired)
            {
                Vacuum(Connection);
            }

            return didSave != SaveStatus.NoChange;
        }

        protected void LoadItems(IDatabaseConnection dbt, bool fullRefresh, Flags flags)
        {
            int newFullRefresh = GetFullRefresh(dbt);

            LoadHeader(dbt, fullRefresh);

            Source.SetUpdatedFullRefresh(newFullRefresh);
        }

        protected SaveStatus SaveItems(IDatabaseConnection dbt, Flags flags)
        {
            Message.StateStruct lastState = Source.LastSyncState;

            SaveHeader(dbt);

            // SaveHeader only moves the counter when it deletes rows. Any other difference in the
            // state, such as a higher HeaderModified, counts as a plain save.
            if (Source.LastSyncState.FullRefreshCounter != lastState.FullRefreshCounter)
            {
                return SaveStatus.SavedVacuumRequired; // vacuum required to reduce file size
            }
            else if (Source.LastSyncState != lastState)
            {
                return SaveStatus.Saved;
            }
            else
            {
                return SaveStatus.NoChange;
            }
        }

        private void LoadHeader(IDatabaseConnection dbt, bool fullRefresh)
        {
            var header = new Dictionary<int, MessageHeader>();
            // On a full refresh, the threshold -1 selects every row whose MODIFIED is 0 or more;
            // otherwise only rows newer than the stored HeaderModified are read.
            var headerModified = fullRefresh ? -1 : Source.State.HeaderModified;
            var rows = DatabaseConnection.Query(dbt, "SELECT ID, NOTE_DATE, NOTE_VALUE, MODIFIED FROM HEADER WHERE (MODIFIED > ?)", headerModified);
            var lastState = Source.LastSyncState;

            foreach (var row in rows)
            {
                DateTime date;
                // SaveHeader writes dates with seven fractional digits, but values without
                // fractions are accepted too. A value that fails to parse becomes DateTime ticks 0
                // instead of failing the load.
                if (!DateTime.TryParseExact(row[1].ToString(), new string[] { "yyyy-MM-dd HH:mm:ss.fffffff", "yyyy-MM-dd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    date = new DateTime(0);
                }

                header[row[0].ToInt()] = new MessageHeader(date, row[2].ToString(), row[3].ToInt());
                // The mark rises to the largest MODIFIED read, so rows 5 and 9 over a stored 7
                // give 9.
                lastState.HeaderModified = Math.Max(lastState.HeaderModified, row[3].ToInt());
            }

            Source.LastSyncState = lastState;
            Source.SetUpdatedHeaders(header, fullRefresh);
        }

        private void SaveHeader(IDatabaseConnection dbt)
        {
            Message.StateStruct state = Source.LastSyncState;
            // Only headers modified after the last saved mark are written, and INSERT OR REPLACE
            // turns a rewrite of an existing ID into an update.
            Dictionary<int, MessageHeader> newHeader = Source.GetHeaders(state.HeaderModified);

            var stmt = DatabaseConnection.PrepareStatement(dbt, "INSERT OR REPLACE INTO HEADER (ID, NOTE_DATE, NOTE_VALUE, MODIFIED) VALUES (?,?,?,?)");
            foreach (var kvp in newHeader)
            {
                // The mark advances to the newest Modified written, so the next save skips these
                // rows.
                state.HeaderModified = Math.Max(state.HeaderModified, kvp.Value.Modified);

                Statement.Execute(stmt, kvp.Key, kvp.Value.Date.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture), kvp.Value.Value, kvp.Value.Modified);
            }

            var deleted = Source.GetDeletedHeaders();
            if (deleted.Count > 0)
            {
                var stmt2 = DatabaseConnection.PrepareStatement(dbt, "DELETE FROM HEADER WHERE ID = ?");

                foreach (int id in deleted)
                {
                    Statement.Execute(stmt2, id);
                }

                // A MODIFIED query cannot reveal deleted rows, so the counter bump tells other
                // instances to reload the whole table. This instance stores the new value itself,
                // so it does not trigger its own full refresh.
                IncrementFullRefresh(dbt);
                state.FullRefreshCounter = GetFullRefresh(dbt);
                Source.ClearDeletedHeaders();
            }

            Source.LastSyncState = state;
        }
    }
}
