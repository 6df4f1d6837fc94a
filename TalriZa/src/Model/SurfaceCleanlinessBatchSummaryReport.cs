using TalriZa.Extensions;
using TalriZa.Portable;

#if !GaltadexBluetoothThicknessGauge
#endif

namespace TalriZa.Model
{
    public class SurfaceCleanlinessBatchSummaryReport : BatchSummaryReport<SurfaceCleanlinessBatch>
    {
        public SurfaceCleanlinessBatchSummaryReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics)
            : base(config, batch, statistics)
        {
        }

        protected override void AddRightColumn()
        {
            AddProjectLabels();
            AddBatchLabels();
            AddGaugeDetails();
            AddBatchDetails();
            AddCalibration();
            AddStatistics();
            AddLimits();
        }

        private void AddCalibration()
        {
            var table = new ReportItemResultTable(CurrentPage)
            {
                HorizontalAnchor = HorizontalAnchors.Right,
                X = DetailsColumnX,
                Y = DetailsY,
                Width = DetailsColumnWidth
            };

            table.Initialise(1, 0.5f, AppResources.Calibration);
            table.AddRow(AppResources.Mode, new[] { Batch.CleanlinessMode.GetDescription() });
            table.AddRow(AppResources.ProfileCorrection, new[] { Batch.ProfileCorrection.GetDescription() });

            DetailsY += table.Height + 4;
        }
    }
}
