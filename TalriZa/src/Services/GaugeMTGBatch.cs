/*
 * A batch record holding display and layout settings, a slot and timestamps, with child batches
 * kept in a list created only when the first child is added.
 */
namespace TalriZa.Services
{
    public class GaugeMTGBatch : IGaugeBatch
    {
        public const int EmptySlot = ushort.MaxValue;

        private System.Collections.Generic.List<GaugeMTGBatch> _subBatches;
        public int AutoBatchPreviousSlot { get; set; }
        public GaugeMTGBatchBatchTypes BatchType { get; set; }
        public int FixedReadings { get; set; }
        /// <summary>
        /// False both when no child was ever added and when the list exists but is empty.
        /// </summary>
        public bool HasSubBatches => _subBatches != null && _subBatches.Count > 0;
        public TalriZa.Model.IndexedType IndexedType { get; set; }
        public string Icon { get; set; }
        public bool IsFixed { get; set; }
        public bool IsGrid { get; set; }
        public string Name { get; set; }
        public int Slot { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public System.DateTime UpdatedDate { get; set; }

        public void AddSubBatch(GaugeMTGBatch file)
        {
            if (_subBatches == null)
            {
                _subBatches = new System.Collections.Generic.List<GaugeMTGBatch>();
            }
            // No null or duplicate check, so the same batch can be added more than once.
            _subBatches.Add(file);
        }

        public System.Collections.Generic.List<GaugeMTGBatch> GetSubBatches()
        {
            if (_subBatches != null)
            {
                // A new list is returned, so callers cannot change this batch's own list, though
                // the child objects are shared.
                return new System.Collections.Generic.List<GaugeMTGBatch>(_subBatches);
            }

            // This is null when AddSubBatch was never called, so callers must check before
            // iterating.
            return _subBatches;
        }
    }
}
