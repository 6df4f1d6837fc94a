/*
 * Describes one batch column. It has a short name, an optional long name and an optional user-set
 * display name, plus a table of unit definitions keyed by id, where id 0 holds the current units.
 * Units go into the table through Clone, and GetUnits returns a fresh clone bound to the owning
 * batch through SetupForBatch. Every member takes a per-instance lock. Clone rebuilds the units
 * table entry by entry and gives the copy its own lock.
 */
using System;
using System.Collections.Generic;

namespace TalriZa.Model
{
    public class BatchColumn : ICloneable
    {
        private readonly Batch _batch;
        private string _customName;
        /// <summary>
        /// Key of the current units in _units. Earlier units kept under other ids through AddUnits
        /// stay readable through GetUnits(id).
        /// </summary>
        private const int SystemUnits = 0;
        private string _longName;
        private string _name;
        private object _padlock = new object();
        private Dictionary<int, BaseUnits> _units = new Dictionary<int, BaseUnits>();

        public BatchColumn(Batch batch, string name, BaseUnits units)
        {
            _batch = batch;
            _name = name;
            _longName = null;
            _customName = null;
            _units[SystemUnits] = (BaseUnits)units.Clone();
        }

        public BatchColumn(Batch batch, string name, string longName, BaseUnits units)
        {
            _batch = batch;
            _name = name;
            _longName = longName;
            _customName = null;
            _units[SystemUnits] = (BaseUnits)units.Clone();
        }

        public string CustomName
        {
            get
            {
                // Falls back from the custom name to the long name and then to the short name.
                lock (_padlock)
                    return _customName ?? _longName ?? _name;
            }

            set
            {
                // Stored trimmed. A null value throws here, because Trim is called on it.
                lock (_padlock)
                    _customName = value.Trim();
            }
        }

        public string LongName
        {
            get
            {
                lock (_padlock)
                    return _longName ?? _name;
            }

            set
            {
                lock (_padlock)
                    _longName = value;
            }
        }

        public string Name
        {
            get
            {
                lock (_padlock)
                    return _name;
            }
            set
            {
                lock (_padlock)
                    _name = value;
            }
        }

        /// <summary>
        /// The LongName and Unit short name, for display outside column headers, allows unit ambiguity
        /// e.g. "Film Thickness (um)", "Film Thickness (mils)"
        /// </summary>
        public string LongNameAndUnit => LongName + " (" + GetUnits().DisplayUnit.ShortName + ")";

        public void AddUnits(int id, BaseUnits units)
        {
            lock (_padlock)
                _units[id] = (BaseUnits)units.Clone();
        }

        /// <summary>
        /// Replaces only the id 0 entry. Entries under other ids are left as they were.
        /// </summary>
        public void ChangeUnits(BaseUnits units)
        {
            lock (_padlock)
                _units[SystemUnits] = (BaseUnits)units.Clone();
        }

        public virtual object Clone()
        {
            lock (_padlock)
            {
                var clone = (BatchColumn)MemberwiseClone();
                // MemberwiseClone copies references, so the lock and the units table are replaced
                // to keep the copy separate. _batch still refers to the same batch.
                clone._padlock = new object();
                clone._units = new Dictionary<int, BaseUnits>();
                foreach (var kv in _units)
                    clone._units.Add(kv.Key, (BaseUnits)kv.Value.Clone());
                return clone;
            }
        }

        /// <summary>
        /// Returns one more than the largest key, starting from 0. For example, keys {0, 2} give 3,
        /// and a table holding only the system entry gives 1.
        /// </summary>
        public int GetNextUnitId()
        {
            lock (_padlock)
            {
                var lastUnitId = 0;
                foreach (var unitId in _units.Keys)
                    lastUnitId = Math.Max(unitId, lastUnitId);
                return lastUnitId + 1;
            }
        }

        /// <summary>
        /// Returns current units with references updated, likely to be used for display
        /// purposes
        /// </summary>
        public virtual BaseUnits GetUnits()
        {
            lock (_padlock)
            {
                var ret = (BaseUnits)_units[SystemUnits].Clone();
                // Binds the copy to this column's batch. The stored entry itself stays unbound.
                ret.SetupForBatch(_batch);
                return ret;
            }
        }

        /// <summary>
        /// Returns previously used units, only for use in
        /// project meta data e.g. errors which could refer to old units
        /// </summary>
        public BaseUnits GetUnits(int id)
        {
            lock (_padlock)
            {
                // Throws KeyNotFoundException for an id that was never added. Unlike GetUnits(),
                // this copy is not bound to the batch.
                var ret = (BaseUnits)_units[id].Clone();
                return ret;
            }
        }
    }
}
