/*
 * Holds the metadata of one batch (name, icon, slot, fixed flags, reading count, dates and indexed
 * type) and an optional list of child batches. The child list is created on the first AddSubBatch,
 * so a batch with no children keeps a null list.
 */
using TalriZa.Model;
using System;
using System.Collections.Generic;

namespace TalriZa.Services
{
    public class Gauge480Batch : IGaugeBatch
    {
        public const int EmptySlot = 0xffff;
        List<Gauge480Batch> _subBatches;

        public int AutoBatchPreviousSlot { get; set; }

        public int FixedReadings { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public bool HasSubBatches { get { return _subBatches != null && _subBatches.Count > 0; } }

        public IndexedType IndexedType { get; set; }

        public string Icon { get; set; }

        public bool IsFixed { get; set; }

        public string Name { get; set; }

        public int Slot { get; set; }

        public void AddSubBatch(Gauge480Batch file)
        {
            if (null == _subBatches) _subBatches = new List<Gauge480Batch>();
            _subBatches.Add(file);
        }

        public List<Gauge480Batch> GetSubBatches()
        {
            // Callers get a copy, so adding to or removing from the returned list does not change
            // this batch. When no child was ever added, null is returned, not an empty list.
            if (_subBatches != null) return new List<Gauge480Batch>(_subBatches);
            return _subBatches;
        }
    }
}
