/*
 * Builds the batch details table for a surface profile summary report, anchored right at the
 * details column position. Rows are added only when they apply. Type appears when exactly one
 * column is visible, and standard appears when one is set. Name in gauge and created date always
 * appear. Updated date, the first and last reading dates, and per-column offsets follow when
 * present. Afterwards DetailsY moves below the table plus 4, so later items start under it.
 */
using System;
using TalriZa.Extensions;
using TalriZa.Portable;

namespace TalriZa.Model
{
    public class SurfaceProfileBatchSummaryReport : ThicknessBatchSummaryReport<SurfaceProfileBatch>
    {
        public SurfaceProfileBatchSummaryReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics) : base(config, batch, statistics)
        {
        }

        protected override void AddBatchDetails()
        {
            var name = this.Batch.Name;

            var table1 = new ReportItemResultTable(this.CurrentPage)
            {
                HorizontalAnchor = HorizontalAnchors.Right,
                X = this.DetailsColumnX,
                Y = this.DetailsY,
                Width = this.DetailsColumnWidth,
            };

            table1.Initialise(1, 0.5f, AppResources.Batch);
            var visible = this.Batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();

            // The type row names the single visible column; with zero or several visible columns
            // it is left out.
            if (visible.Length == 1)
            {
                table1.AddRow(AppResources.Type, new string[] { this.Batch.GetColumn(visible[0]).Name });
            }

            if (this.Batch.BatchStandard != SurfaceProfileBatchStandards.None)
            {
                table1.AddRow(AppResources.Standard, new string[] { this.Batch.BatchStandard.GetDescription() });
            }

            table1.AddRow(AppResources.NameInGauge, new string[] { this.Batch.OriginalId });

            table1.AddRow(AppResources.CreatedDate, new string[] { DateTimeHelper.SafeToString(this.Batch.CreatedDate) });
            if (this.Batch.HasUpdatedDate)
            {
                table1.AddRow(AppResources.UpdatedDate, new string[] { DateTimeHelper.SafeToString(this.Batch.UpdatedDate) });
            }
            if (this.Batch.HasDateTime)
            {
                table1.AddRow(AppResources.FirstReadingDate, new string[] { DateTimeHelper.SafeToString(this.Batch.FromDate) });
                table1.AddRow(AppResources.LastReadingDate, new string[] { DateTimeHelper.SafeToString(this.Batch.ToDate) });
            }
            if (this.Batch.HasOffset)
            {
                // Collects each visible column's offset in that column's own units as a
                // comma-separated list, such as two columns giving "x, y".
                var offsetList = "";
                var visibles = this.Batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();

                for (int i = 0; i < visibles.Length; i++)
                {
                    var units = this.Batch.GetColumn(visibles[i]).GetUnits();
                    if (offsetList != "")
                        offsetList += ", ";
                    offsetList += units.ToDisplayStringWithUnit(this.Batch.GetOffsetValue(visibles[i]));
                }
                table1.AddRow(AppResources.Offset, new string[] { offsetList });
            }

            // Keeps a 4-unit gap between this table and whatever the report places next.
            this.DetailsY += table1.Height + 4;
        }

    }
}
