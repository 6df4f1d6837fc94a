/*
 * Base class for syncing a source item with its SQLite file. Sync opens the file, calls Create
 * when the file is missing and creation is allowed, then calls the LoadAndSave hook, and disposes
 * the connection in a finally block. Subclasses override Create and LoadAndSave and use the
 * Connection and Source that Sync sets, which are usable only during that call. The helper methods
 * create and read single-row counter tables.
 */
using System;
using System.IO;
using TalriZa.Model;
using SQLitePCL.pretty;

namespace TalriZa.Services
{
    public class BaseSync<T>
        where T : BaseItem
    {
        /// <summary>
        /// Set by each Sync call and disposed at its end; afterwards the field still refers to the
        /// disposed connection.
        /// </summary>
        private SQLiteDatabaseConnection _connection;
        private T _source;

        public BaseSync()
        {
        }

        public SQLiteDatabaseConnection Connection => _connection;

        public T Source => _source;

        public void CreateModified(IDatabaseConnection dbt)
        {
            // Each table gets exactly one row, starting at 0. IncrementFullRefresh updates that
            // row and GetFullRefresh reads it.
            dbt.Execute("CREATE TABLE MODIFIED (VALUE INTEGER)");
            dbt.Execute("INSERT INTO MODIFIED (VALUE) VALUES (0)");
            dbt.Execute("CREATE TABLE FULL_REFRESH (VALUE INTEGER)");
            dbt.Execute("INSERT INTO FULL_REFRESH (VALUE) VALUES (0)");
            dbt.Execute("CREATE TABLE GENERATOR (VALUE INTEGER)");
            dbt.Execute("INSERT INTO GENERATOR (VALUE) VALUES (0)");
        }

        public virtual bool Sync(
            T source, bool createIfNotExist = false,
            bool fullRefresh = false, bool canSave = true, int flags = 65535)
        {
            bool createRequired = false;

            bool exists = File.Exists(source.SqliteFilePath);
            // A missing file throws unless createIfNotExist is set, and the throw happens before
            // any field is assigned.
            if(!exists && !createIfNotExist)
            {
                throw new Exception("File \"" + source.SqliteFilePath + "\" not found");
            }

            _source = source;
            _connection = SQLite3.Open(source.SqliteFilePath);

            try
            {
                if (!exists)
                {
                    Create();
                    createRequired = true;
                }
                // The result is true when the file was newly created or LoadAndSave returns true.
                // For example, a new file with LoadAndSave returning false still gives true.
                createRequired |= LoadAndSave(fullRefresh, canSave, flags);
            }
            finally
            {
                _connection.Dispose();
            }

            return createRequired;
        }

        protected void IncrementFullRefresh(IDatabaseConnection dbt)
        {
            dbt.Execute("UPDATE FULL_REFRESH SET VALUE = VALUE + 1");
        }

        protected int GetFullRefresh(IDatabaseConnection dbt)
        {
            // Returns the first row's value, or 0 when the table has no rows.
            foreach (var reader in dbt.Query("SELECT VALUE FROM FULL_REFRESH"))
            {
                return reader[0].ToInt();
            }
            return 0;
        }

        protected void Vacuum(IDatabaseConnection dbt)
        {
            dbt.Execute("VACUUM");
        }

        protected virtual void Create()
        {
        }

        protected virtual bool LoadAndSave(bool fullRefresh, bool canSave, int flags)
        {
            return false;
        }
    }
}
