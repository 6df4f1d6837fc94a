/*
 * Keeps one gauge batch's settings and timestamps, plus child batches in a private list that is
 * created only when the first child is added.
 */
using System;
using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services
{

    public class Gauge130MK2Batch : IGaugeBatch
    {
        public const int EmptySlot = 0xFFFF; // 65535 pentru gauge-130MK2.

        public int AutoBatchPreviousSlot { get; set; }
        public Gauge130MK2BatchBatchTypes BatchType { get; set; }
        public DateTime CreatedDate { get; set; }
        public int FixedReadings { get; set; }

        private List<Gauge130MK2Batch> _subBatches;

        /// <summary>
        /// False before any child is added, while the list is null, and while it is empty.
        /// </summary>
        public bool HasSubBatches => _subBatches != null && _subBatches.Count > 0;
        public IndexedType IndexedType { get; set; }
        public string Icon { get; set; }
        public bool IsFixed { get; set; }
        public string Name { get; set; }
        public int Slot { get; set; }

        public DateTime UpdatedDate { get; set; }

        public void AddSubBatch(Gauge130MK2Batch file)
        {
            if (_subBatches == null)
            {
                _subBatches = new List<Gauge130MK2Batch>();
            }

            _subBatches.Add(file);
        }

        public List<Gauge130MK2Batch> GetSubBatches()
        {
            if (_subBatches != null)
            {
                // Returns a copy, so caller changes do not alter the children.
                return new List<Gauge130MK2Batch>(_subBatches);
            }
            else
            {
                // Null here, not an empty list, when no child was ever added.
                return _subBatches;
            }
        }
    }
}
