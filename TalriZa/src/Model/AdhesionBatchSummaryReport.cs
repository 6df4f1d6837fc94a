/*
 * Builds the right-hand column of an adhesion batch summary report: project, batch and gauge
 * labels, an adhesion settings table, then statistics. The adhesion table is placed at the shared
 * DetailsY position and then pushes DetailsY down, so whatever is drawn next starts below it.
 */
using TalriZa.Extensions;
using TalriZa.Portable;

namespace TalriZa.Model
{
    public class AdhesionBatchSummaryReport : BatchSummaryReport<AdhesionBatch>
    {
        public AdhesionBatchSummaryReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics)
            : base(config, batch, statistics)
        { }

        protected override void AddRightColumn()
        {
            AddProjectLabels();
            AddBatchLabels();

            AddGaugeDetails();
            AddBatchDetails();

            AddAdhesion();
            AddStatistics();
        }

        void AddAdhesion()
        {
            var results = new ReportItemResultTable(CurrentPage);
            results.HorizontalAnchor = HorizontalAnchors.Right;
            results.X = DetailsColumnX;
            results.Y = DetailsY;
            results.Width = DetailsColumnWidth;
            results.Initialise(1, 0.5f, AppResources.Adhesion);

            // Units of column 0 format both the low limit and the target rate.
            var units = Batch.GetColumn(0).GetUnits();
            results.AddRow(AppResources.DollySize, new[] { Batch.DollySize.GetDescription() });
            results.AddRow(AppResources.PullTo, new[] { Batch.PullToMax ? AppResources.Maximum : AppResources.Limit });
            if (Batch.GetLimitEnabled(0, "LowLimit"))
                results.AddRow(AppResources.Limit, new[] { units.ToDisplayStringWithUnit(Batch.GetLimitValue(0, "LowLimit")) });
            results.AddRow(AppResources.Layers, new[] { Batch.Layers.GetDescription() });
            // Hold times that scale below 1 after multiplying by ten and truncating show as Off,
            // e.g. 0.05 gives 0; 0.1 gives 1 and prints as 0.1.
            if ((int)(Batch.HoldTime * 10) == 0)
                results.AddRow(AppResources.HoldTime, new[] { AppResources.Off });
            else
                results.AddRow(AppResources.HoldTime, new[] { Batch.HoldTime.ToString("F1") });
            results.AddRow(AppResources.TargetRate, new[] { string.Format("{0}/s", units.ToDisplayStringWithUnit(Batch.TargetRate) ) });
            results.AddRow(AppResources.SkirtType, new[] { Batch.SkirtType.GetDescription() });
            results.AddRow(AppResources.Cutter, new[] { Batch.Cutter.GetDescription() });

            // The extra 4 leaves a gap before the statistics section.
            DetailsY += results.Height + 4;
        }
    }
}
