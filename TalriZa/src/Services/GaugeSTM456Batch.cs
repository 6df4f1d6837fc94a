using System.Collections.Generic;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// A batch listed by an STM456-family gauge. Batches the gauge split automatically are
    /// chained through AutoBatchPreviousSlot and gathered by the driver under one batch with slot
    /// -1 that holds them as sub-batches.
    /// </summary>
    public class GaugeSTM456Batch : IGaugeBatch
    {
        /// <summary>
        /// Slot value 0xFFFF (65535): no slot, also "no previous slot" for the head of a chain.
        /// </summary>
        public const int EmptySlot = 0xFFFF;

        private List<GaugeSTM456Batch> _subBatches;

        public int AutoBatchPreviousSlot { get; set; } = EmptySlot;

        public int FixedReadings { get; set; }

        /// <summary>
        /// False both before the first add and while the list is null.
        /// </summary>
        public bool HasSubBatches
        {
            get { return _subBatches != null && _subBatches.Count > 0; }
        }

        public string Icon { get; set; }

        public IndexedType IndexedType { get; set; }

        public bool IsFixed { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Number of readings the gauge holds in this slot.
        /// </summary>
        public int Readings { get; set; }

        public int Slot { get; set; } = EmptySlot;

        public void AddSubBatch(GaugeSTM456Batch batch)
        {
            if (_subBatches == null)
            {
                _subBatches = new List<GaugeSTM456Batch>();
            }

            _subBatches.Add(batch);
        }

        /// <summary>
        /// A copy of the list, or null when no sub-batch was ever added.
        /// </summary>
        public List<GaugeSTM456Batch> GetSubBatches()
        {
            return _subBatches != null ? new List<GaugeSTM456Batch>(_subBatches) : null;
        }
    }
}
