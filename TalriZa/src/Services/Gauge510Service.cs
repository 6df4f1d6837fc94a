/*
 * Holds two data types: a batch record that can own a list of child batches, and a read-only
 * snapshot of one gauge's test settings. The child list is created on the first add, and reads
 * return copies of it.
 */
using TalriZa.Model;
using System;
using System.Collections.Generic;

namespace TalriZa.Services
{
    public class Gauge510Batch : IGaugeBatch
    {
        public const int EmptySlot = 0xFFFF;

        /// <summary>
        /// Stays null until the first AddSubBatch, which is why HasSubBatches checks both null and
        /// count.
        /// </summary>
        private List<Gauge510Batch> _subBatches = null;

        public int AutoBatchPreviousSlot { get; set; }
        public DateTime CreatedDate { get; set; }
        public int FixedReadings { get; set; }
        public bool HasSubBatches { get { return _subBatches != null && _subBatches.Count > 0; } }
        public IndexedType IndexedType { get; set; }
        public string Icon { get; set; }
        public bool IsFixed { get; set; }
        public string Name { get; set; }
        public int Slot { get; set; }
        public DateTime UpdatedDate { get; set; }

        /// <summary>
        /// Nothing checks for duplicates or null, so adding the same batch twice stores it twice.
        /// </summary>
        public void AddSubBatch(Gauge510Batch file)
        {
            if (_subBatches == null)
            {
                _subBatches = new List<Gauge510Batch>();
            }

            _subBatches.Add(file);
        }

        /// <summary>
        /// Returns a shallow copy, so callers can reorder or remove entries without touching the
        /// internal list. It returns null when nothing was ever added, so callers must check.
        /// </summary>
        public List<Gauge510Batch> GetSubBatches()
        {
            if (_subBatches != null)
            {
                return new List<Gauge510Batch>(_subBatches);
            }
            return _subBatches;
        }
    }

    public class Gauge510GaugeStatus
    {
        /// <summary>
        /// Every value is set here once, and the get-only properties keep the snapshot fixed.
        /// limitEnabled comes second in the parameters but is assigned last.
        /// </summary>
        public Gauge510GaugeStatus(Gauge510 gauge,
            bool limitEnabled,
            float limit,
            float targetRate,
            float holdTime,
            AdhesionBatchDollySize dollySize,
            bool pullToMax)
        {
            Gauge = gauge;
            Limit = limit;
            TargetRate = targetRate;
            HoldTime = holdTime;
            DollySize = dollySize;
            PullToMax = pullToMax;
            LimitEnabled = limitEnabled;
        }

        public Gauge510 Gauge { get; }
        public float Limit { get; }
        public float TargetRate { get; }
        public float HoldTime { get; }
        public AdhesionBatchDollySize DollySize { get; }
        public bool PullToMax { get; }
        public bool LimitEnabled { get; }
    }
}
