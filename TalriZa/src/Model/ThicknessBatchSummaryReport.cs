/*
 * Builds the right-hand column of the summary report for thickness batches. AddRightColumn stacks
 * tables down the column in a fixed order; the probe and calibration helpers place their table at
 * DetailsY and then move DetailsY past it, so any new section must advance DetailsY the same way.
 * The probe and calibration tables are left out when there is nothing to show. Statistics and
 * limits use the single-column or multi-column form depending on how many columns qualify.
 */
using TalriZa.Extensions;
using TalriZa.Portable;

namespace TalriZa.Model
{
	/// <summary>
	/// The summary of a thickness batch: the standard summary with the probe and its calibration,
	/// by side, in the right-hand column.
	/// </summary>
	public class ThicknessBatchSummaryReport<T> : BatchSummaryReport<T> where T : ThicknessBatch
	{
		public ThicknessBatchSummaryReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics) : base(config, batch, statistics)
		{
		}

		protected override void AddRightColumn()
		{
			AddProjectLabels();
			AddBatchLabels();
			AddGaugeDetails();
			AddProbeDetails();
			AddBatchDetails();
			AddCalibration();

			var individualIndexes = Batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();
			// Neither form is added when no column qualifies.
			if (individualIndexes.Length == 1)
			{
				AddStatistics();
				AddLimits();
			}
			else if (individualIndexes.Length > 1)
			{
				AddMultiColumnStatistics();
				AddMultiColumnLimits();
			}
		}

		private void AddProbeDetails()
		{
			// Without a probe type there is no probe table at all. The serial number row is added
			// only when a serial is set.
			if (string.IsNullOrEmpty(Batch.ProbeType))
				return;

			var table = NewTable(AppResources.Probe);
			table.AddRow(AppResources.Type, Batch.ProbeType);
			if (!string.IsNullOrEmpty(Batch.ProbeId))
				table.AddRow(AppResources.SerialNumber, Batch.ProbeId);
			DetailsY += table.Height + GridSpacer;
		}

		/// <summary>
		/// One block of rows per enabled probe side; nothing when the calibration is unknown.
		/// </summary>
		private void AddCalibration()
		{
			var sides = new[] { Batch.CalibrationInfoSide0, Batch.CalibrationInfoSide1 };
			if (!sides[0].Enabled && !sides[1].Enabled)
				return;

			var units = Batch.GetColumn(0).GetUnits();
			var table = NewTable(AppResources.Calibration);
			table.AddRow(AppResources.CalibrationMethod, Batch.CalibrationMethod.GetDescription());
			for (var side = 0; side < sides.Length; side++)
			{
				if (!sides[side].Enabled)
					continue;
				table.AddRow(AppResources.Type, Batch.GetSideType(side));
				table.AddRow(AppResources.CalibratedDate, sides[side].DateAsString());
				// Foil rows appear only for electromagnetic calibrations.
				if (sides[side].CalibrationType == ThicknessBatchCalibrationType.Electromagnetic)
				{
					table.AddRow(AppResources.ThickFoil, units.ToDisplayStringWithUnit(sides[side].ThickFoil));
					table.AddRow(AppResources.ThinFoil, units.ToDisplayStringWithUnit(sides[side].ThinFoil));
				}
			}
			DetailsY += table.Height + GridSpacer;
		}

		private ReportItemResultTable NewTable(string title)
		{
			var table = new ReportItemResultTable(CurrentPage)
			{
				HorizontalAnchor = HorizontalAnchors.Right,
				X = DetailsColumnX,
				Y = DetailsY,
				Width = DetailsColumnWidth
			};
			// NewTable only places and titles the table. Callers fill it and then advance
			// DetailsY.
			table.Initialise(1, 0.5f, title);
			return table;
		}
	}
}
