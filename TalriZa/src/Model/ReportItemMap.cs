/*
 * A report map item that works out how many rows of its batch it covers. Starting at the batch's
 * start row on the parent page, it takes rows until it has MarkersPerMap readings that have a
 * location and count toward statistics, or until the batch ends. GetEndRow merges that last row
 * into a per-batch maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalriZa.Model
{
    public class ReportItemMap : ReportItemBase
    {

        #region Local Variables
        private const int MarkersPerMap = 100;
        private const int Resolution = 800;
        #endregion

        #region Constructors
        public ReportItemMap()
            :base()
        {
        }

        public ReportItemMap(ReportPage parent)
            : base(parent)
        {
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// The default of -1 means no batch, and GetRowCount then returns only the start row that
        /// the page gives for -1.
        /// </summary>
        public int BatchIndex { get; set; } = -1;
        public string GoogleApiKey { get; set; }

        public override void GetEndRow(Dictionary<int, int> maxRow)
        {
            base.GetEndRow(maxRow);
            
            int y = GetRowCount() - 1;

            int my;
            // Keeps the larger end row for each batch index, and adds the key the first time that
            // index is seen.
            if (maxRow.TryGetValue(BatchIndex, out my))
            {
                maxRow[BatchIndex] = Math.Max(my, y);
                return;
            }

            maxRow.Add(BatchIndex, y);
        }

        /// <summary>
        ///  Get the number of rows this map item will take up
        /// </summary>
        public int GetRowCount()
        {
            // count is an absolute row number, so the result is one past the last row scanned. For
            // example, from start row 0 where only odd rows qualify, the 100th marker is row 199,
            // the loop ends with count 200, and GetEndRow records 199. In a 50-row batch the loop
            // ends at 50.
            var count = Parent.GetBatchStartRow(BatchIndex);

            if (BatchIndex != -1)
            {
                var batch = Parent.ParentReport.Batches[BatchIndex].Batch;

                var thisMarker = 0;
                while (thisMarker < MarkersPerMap && count < batch.RowCount)
                {
                    var reading = batch.GetReading(count);
                    if (reading.HasLocation && reading.IncludeInStats)
                    {
                        thisMarker++;
                    }

                    count++;
                }
            }

            return count;
        }
        #endregion
    }
}
