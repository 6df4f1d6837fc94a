/*
 * Lays out a one-page batch summary report, with charts in a left column and stacked result tables
 * in a right column. GenerateReport creates the page, fixes the two column geometries from the
 * page width, and then fills the charts, the right column, an optional note and a signature line.
 * Right-column tables stack downward through DetailsY. When more than one column is charted,
 * full-width statistics and limits tables stack from BottomY under the individuals chart instead.
 * Each table moves its cursor down by its own height plus GridSpacer, and the note is placed after
 * everything else because its top depends on both cursors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OxyPlot;

using TalriZa.Portable;
using TalriZa.Portable.Helpers;

namespace TalriZa.Model
{
	/// <summary>
	/// Summary report for one batch, built as a BatchReport. All batch-specific items use batch
	/// index 0.
	/// </summary>
	public class BatchSummaryReport<T> : BatchReport<T>
		where T : Batch
	{
		/// <summary>
		/// Leaves CurrentPage null, so nothing that reads the page size may run until
		/// GenerateReport has called NewPage.
		/// </summary>
		public BatchSummaryReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics)
			: base(config, batch, statistics)
		{
			CurrentPage = null;
		}

		/// <summary>
		/// Reads the statistics object of the first entry in Batches, not the constructor argument
		/// directly. All the statistics and limits tables get their values from it.
		/// </summary>
		public IBatchStatistics Statistics => this.Batches[0].Statistics;

		/// <summary>
		/// The left column holds the individuals chart and, for a single charted column, the
		/// histogram.
		/// </summary>
		protected float ChartColumnWidth { get; set; }
		protected float ChartColumnX { get; set; }
		protected float DetailsColumnWidth { get; set; }
		protected float DetailsColumnX { get; set; }
		/// <summary>
		/// Running top edge for the next right-column table. NewPage resets it to 30, and each
		/// right-column table adds its height plus GridSpacer.
		/// </summary>
		protected float DetailsY { get; set; }
		/// <summary>
		/// Vertical gap, in page units, left between stacked tables.
		/// </summary>
		protected const float GridSpacer = 4;
		/// <summary>
		/// Running top edge for the full-width tables. The start value 114 equals the individuals
		/// frame bottom (30 + 80) plus GridSpacer. It is a plain field that NewPage does not reset.
		/// </summary>
		protected float BottomY = 114;

		/// <summary>
		/// The order matters here. The geometry needs CurrentPage, which exists only after NewPage.
		/// The note reads DetailsY and BottomY, so it must follow AddRightColumn.
		/// </summary>
		public override void GenerateReport()
		{
			NewPage();

			// The page is split into two equal columns with 10-unit outer margins and a 5-unit
			// gutter. For example, with a width of 210 the chart column spans 10 to 102.5 and the
			// details column spans 107.5 to 200, each 92.5 wide.
			ChartColumnX = 10;
			ChartColumnWidth = CurrentPage.Size.Width / 2 - 12.5f;
			DetailsColumnX = CurrentPage.Size.Width / 2 + 2.5f;
			DetailsColumnWidth = CurrentPage.Size.Width / 2 - 12.5f;

			AddHeader();
			AddCharts();
			AddRightColumn();

			// The note box is added only when the note is not exactly the empty string.
			if (this.Batch.Note != "")
			{
				AddNote();
			}
			AddSignature();
		}

		/// <summary>
		/// Restarts the right-column stack at y 30, level with the top of the chart frames.
		/// </summary>
		public override void NewPage()
		{
			base.NewPage();

			this.DetailsY = 30;
		}

		/// <summary>
		/// Adds the batch table: the name in the gauge, the created date, an optional updated date,
		/// optional first and last reading dates, and an optional offset row. Afterwards it
		/// advances DetailsY.
		/// </summary>
		protected virtual void AddBatchDetails()
		{
			var table = new ReportItemResultTable(this.CurrentPage);
			table.HorizontalAnchor = HorizontalAnchors.Right;
			table.X = this.DetailsColumnX;
			table.Y = this.DetailsY;
			table.Width = this.DetailsColumnWidth;
			table.Initialise(1, 0.5f, AppResources.Batch);

			// Add a row for the original gauge ID.
			table.AddRow(AppResources.NameInGauge, new string[] { this.Batch.OriginalId });
			table.AddRow(AppResources.CreatedDate, new string[] { DateTimeHelper.SafeToString(this.Batch.CreatedDate) });
			if (this.Batch.HasUpdatedDate)
			{
				table.AddRow(AppResources.UpdatedDate, new string[] { DateTimeHelper.SafeToString(this.Batch.UpdatedDate) });
			}
			if (this.Batch.HasDateTime)
			{
				table.AddRow(AppResources.FirstReadingDate, new string[] { DateTimeHelper.SafeToString(this.Batch.FromDate) });
				table.AddRow(AppResources.LastReadingDate, new string[] { DateTimeHelper.SafeToString(this.Batch.ToDate) });
			}

			// Add a row for the offset (if any exists).
			if (this.Batch.HasOffset)
			{
				// Builds one comma-separated offset string across all charted columns, each value
				// in its own column's units. For example, two columns give "0.10 mm, 0.20 mm".
				var offset = "";
				var individualIndexes = this.Batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();
				for (var j = 0; j < individualIndexes.Length; j++)
				{
					var units = this.Batch.GetColumn(individualIndexes[j]).GetUnits();
					if (offset != "") offset += ", ";
					offset += units.ToDisplayStringWithUnit(this.Batch.GetOffsetValue(individualIndexes[j]));
				}

				table.AddRow(AppResources.Offset, new string[] { offset });
			}

			this.DetailsY += table.Height + GridSpacer;
		}

		/// <summary>
		/// Adds a Labels table only when the batch has at least one label. In that case it first
		/// lists the enabled project label slots 0 to 4 in slot order, matching batch labels by the
		/// project label's description. It then lists batch labels that the project does not
		/// define, skipping those with empty values.
		/// </summary>
		protected void AddBatchLabels()
		{
			var projectLabels = this.Batch.Project.GetBatchLabels(0);
			var labels = this.Batch.GetLabels(0);

			if (labels.Count > 0)
			{
				var table = new ReportItemResultTable(this.CurrentPage);
				table.HorizontalAnchor = HorizontalAnchors.Right;
				table.X = this.DetailsColumnX;
				table.Y = this.DetailsY;
				table.Width = this.DetailsColumnWidth;
				table.Initialise(1, 0.5f, AppResources.Labels);

				for (var k = 0; k < 5; k++)
				{
					ProjectBatchLabel projectLabel;
					if (projectLabels.TryGetValue(k, out projectLabel) && projectLabel.Enabled)
					{
						// An enabled project label with no matching batch label still gets a row,
						// shown with an empty value.
						var labelValue = "";
						BatchLabel label;
						if (labels.TryGetValue(projectLabel.Description, out label))
						{
							labelValue = label.Value;
						}

						table.AddRow(projectLabel.Description, new string[] { labelValue });
					}
				}
				// This second pass picks up batch-only labels. Labels already covered by the
				// project slots are excluded through ContainsProjectBatchLabel, so they are not
				// listed twice.
				foreach (var label in labels)
				{
					if (!this.Batch.Project.ContainsProjectBatchLabel(label.Key) && label.Value.Value != "")
					{
						var labelValue = "";
						BatchLabel readingLabel;
						if (labels.TryGetValue(label.Key, out readingLabel))
						{
							labelValue = label.Value.Value;
						}

						table.AddRow(label.Key, new string[] { labelValue });
					}
				}
				this.DetailsY += table.Height + GridSpacer;
			}
		}

		/// <summary>
		/// Draws each chart inside a framed table: a bold title row over an empty cell. The chart
		/// is inset 3 units on each side and starts 3 units below the frame top, so it sits inside
		/// the border. With exactly one charted column, it draws an individuals chart and a
		/// histogram. Otherwise it draws only an individuals chart for all columns.
		/// </summary>
		protected virtual void AddCharts()
		{
			var individualIndexes = this.Batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();

			if (individualIndexes.Length == 1)
			{
				var individualsChart = new ReportItemIndividualsChart(CurrentPage);
				individualsChart.Border = Borders.None;
				individualsChart.Title = "";
				individualsChart.BatchIndex = 0;
				individualsChart.HorizontalAnchor = HorizontalAnchors.Stretch;
				individualsChart.X = this.ChartColumnX + 3;
				individualsChart.Y = 33;
				individualsChart.Width = this.ChartColumnWidth - 6;
				individualsChart.Height = 77;
				individualsChart.Column = individualIndexes[0];

				// The individuals frame spans y 30 to 110. The chart, at y 33 with height 77, ends
				// level with the frame bottom.
				var individualsTable = new ReportItemTable(this.CurrentPage);
				individualsTable.HorizontalAnchor = HorizontalAnchors.Stretch;
				individualsTable.X = this.ChartColumnX;
				individualsTable.Y = 30;
				individualsTable.Width = this.ChartColumnWidth;
				individualsTable.Height = 80;
				individualsTable.Columns = 1;
				individualsTable.Rows = 2;
				individualsTable.RowHeights[0] = new Row(false, 3);
				individualsTable.RowHeights[1] = new Row(true, 1);
				individualsTable.ColumnWidths[0] = new Column(true, 1);
				individualsTable.Cells.Add(new CellLocation(0, 0), new CellDetails(AppResources.Individuals, StringAlignment.Center, StringAlignment.Near, 1, 1, null, Borders.Bottom | Borders.Left | Borders.Right | Borders.Top, false, null, null, false, new FontInfo { FontStyle = FontStyle.Bold }));
				individualsTable.Cells.Add(new CellLocation(1, 0), new CellDetails("", StringAlignment.Near, StringAlignment.Near, 1, 1, null, Borders.Bottom | Borders.Left | Borders.Right | Borders.Top, false, null, null, false, null));

				// The histogram frame starts at 119, which is the individuals frame bottom (110)
				// plus a 9-unit gap. It spans 119 to 199.
				var histogramChart = new ReportItemHistogramChart(CurrentPage);
				histogramChart.Border = Borders.None;
				histogramChart.Title = "";
				histogramChart.BatchIndex = 0;
				histogramChart.HorizontalAnchor = HorizontalAnchors.Stretch;
				histogramChart.X = this.ChartColumnX + 3;
				histogramChart.Y = 122;
				histogramChart.Width = this.ChartColumnWidth - 6;
				histogramChart.Height = 77;
				histogramChart.Column = individualIndexes[0];

				var histogramTable = new ReportItemTable(this.CurrentPage);
				histogramTable.HorizontalAnchor = HorizontalAnchors.Stretch;
				histogramTable.X = this.ChartColumnX;
				histogramTable.Y = 119;
				histogramTable.Width = this.ChartColumnWidth;
				histogramTable.Height = 80;
				histogramTable.Columns = 1;
				histogramTable.Rows = 2;
				histogramTable.RowHeights[0] = new Row(false, 3);
				histogramTable.RowHeights[1] = new Row(true, 1);
				histogramTable.ColumnWidths[0] = new Column(true, 1);
				histogramTable.Cells.Add(new CellLocation(0, 0), new CellDetails(AppResources.Histogram, StringAlignment.Center, StringAlignment.Near, 1, 1, null, Borders.Bottom | Borders.Left | Borders.Right | Borders.Top, false, null, null, false, new FontInfo { FontStyle = FontStyle.Bold }));
				histogramTable.Cells.Add(new CellLocation(1, 0), new CellDetails("", StringAlignment.Near, StringAlignment.Near, 1, 1, null, Borders.Bottom | Borders.Left | Borders.Right | Borders.Top, false, null, null, false, null));
			}
			else
			{
				var individualsChart = new ReportItemIndividualsChart(CurrentPage);
				individualsChart.Border = Borders.None;
				individualsChart.Title = "";
				individualsChart.BatchIndex = 0;
				individualsChart.HorizontalAnchor = HorizontalAnchors.Stretch;
				individualsChart.X = this.ChartColumnX + 3;
				individualsChart.Y = 33;
				individualsChart.Width = this.ChartColumnWidth - 6;
				individualsChart.Height = 77;
				individualsChart.Column = -1; // Plot all columns at the same time

				// Set the lines colors.
				var colors = BatchCharts.GetDefaultColors();
				var colorIndex = 0;
				for (var columnIndex = 0; columnIndex < this.Config.IndividualColumns.Length; columnIndex++)
				{
					if (this.Config.IndividualColumns[columnIndex])
					{
						individualsChart.LineColors.Add(columnIndex, new XmlColor(colors[colorIndex % colors.Count]));
						colorIndex++;
					}
					else
					{
						individualsChart.LineColors.Add(columnIndex, new XmlColor(OxyColor.FromArgb(0, 0, 0, 0)));
					}
				}

				var individualsTable = new ReportItemTable(CurrentPage);
				individualsTable.HorizontalAnchor = HorizontalAnchors.Stretch;
				individualsTable.X = this.ChartColumnX;
				individualsTable.Y = 30;
				individualsTable.Width = this.ChartColumnWidth;
				individualsTable.Height = 80;
				individualsTable.Columns = 1;
				individualsTable.Rows = 2;
				individualsTable.RowHeights[0] = new Row(false, 3);
				individualsTable.RowHeights[1] = new Row(true, 1);
				individualsTable.ColumnWidths[0] = new Column(true, 1);
				individualsTable.Cells.Add(new CellLocation(0, 0), new CellDetails(AppResources.Individuals, StringAlignment.Center, StringAlignment.Near, 1, 1, null, Borders.Bottom | Borders.Left | Borders.Right | Borders.Top, false, null, null, false, new FontInfo { FontStyle = FontStyle.Bold }));
				individualsTable.Cells.Add(new CellLocation(1, 0), new CellDetails("", StringAlignment.Near, StringAlignment.Near, 1, 1, null, Borders.Bottom | Borders.Left | Borders.Right | Borders.Top, false, null, null, false, null));
			}
		}

		/// <summary>
		/// Adds the gauge table only when a gauge type is present. The PCB serial and serial number
		/// rows are each added only when non-empty.
		/// </summary>
		protected void AddGaugeDetails()
		{
			if (!string.IsNullOrEmpty(this.Batch.GaugeType))
			{
				var table = new ReportItemResultTable(this.CurrentPage);
				table.HorizontalAnchor = HorizontalAnchors.Right;
				table.X = this.DetailsColumnX;
				table.Y = this.DetailsY;
				table.Width = this.DetailsColumnWidth;
				table.Initialise(1, 0.5f, AppResources.Gauge);

				table.AddRow(AppResources.Type, new string[] { this.Batch.GaugeType });
				if (!string.IsNullOrEmpty(this.Batch.GaugePCBId))
				{
					table.AddRow(AppResources.PCBSerialNumber, new string[] { this.Batch.GaugePCBId });
				}
				if (!string.IsNullOrEmpty(this.Batch.GaugeId))
				{
					table.AddRow(AppResources.SerialNumber, new string[] { this.Batch.GaugeId });
				}

				this.DetailsY += table.Height + GridSpacer;
			}
		}

		/// <summary>
		/// Adds a three-column limits table in the right column, but only with exactly one charted
		/// column and at least one enabled limit. Each high or low row pairs the limit value with
		/// the matching out-of-limit statistic, found by its id.
		/// </summary>
		protected void AddLimits()
		{
			var individualIndexes = this.Batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();

			if (individualIndexes.Length == 1)
			{
				// The table is skipped entirely when none of the high, low or nominal limits is
				// enabled. In that case DetailsY is left unchanged.
				if (this.Batch.GetLimitEnabled(individualIndexes[0], "HighLimit") ||
						this.Batch.GetLimitEnabled(individualIndexes[0], "LowLimit") ||
						this.Batch.GetLimitEnabled(individualIndexes[0], "Nominal"))
				{
					var table = new ReportItemResultTable(this.CurrentPage);
					table.HorizontalAnchor = HorizontalAnchors.Right;
					table.X = this.DetailsColumnX;
					table.Y = this.DetailsY;
					table.Width = this.DetailsColumnWidth;
					table.Initialise(3, 0.5f, AppResources.Limits);

					var units = this.Batch.GetColumn(individualIndexes[0]).GetUnits();
					// Formatted statistics for the single charted column supply the above-high and
					// below-low values by id.
					var stats = Statistics.GetBatchColumnStatistics(individualIndexes[0]).GetFormattedStatistics();

					if (this.Batch.GetLimitEnabled(individualIndexes[0], "HighLimit"))
					{
						table.AddRow(this.Batch.GetRawLimitName("HighLimit"), new string[] { units.ToDisplayStringWithUnit(this.Batch.GetLimitValue(individualIndexes[0], "HighLimit")), AppResources.AboveHighLimit, stats.Find(x => x.Id == "ABOVEHIGH").Value });
					}

					if (this.Batch.GetLimitEnabled(individualIndexes[0], "LowLimit"))
					{
						table.AddRow(this.Batch.GetRawLimitName("LowLimit"), new string[] { units.ToDisplayStringWithUnit(this.Batch.GetLimitValue(individualIndexes[0], "LowLimit")), AppResources.BelowLowLimit, stats.Find(x => x.Id == "BELOWLOW").Value });
					}

					if (this.Batch.GetLimitEnabled(individualIndexes[0], "Nominal"))
					{
						table.AddRow(this.Batch.GetRawLimitName("Nominal"), new string[] { units.ToDisplayStringWithUnit(this.Batch.GetLimitValue(individualIndexes[0], "Nominal")), " " });
					}

					this.DetailsY += table.Height + GridSpacer;
				}
			}
		}

		/// <summary>
		/// Builds a full-width limits table at BottomY with one value column per charted column,
		/// headed by the column names. It has up to three groups (high, low and nominal), and each
		/// group appears only if any column has that limit enabled. Cells for columns where the
		/// limit is disabled stay null.
		/// </summary>
		protected void AddMultiColumnLimits()
		{
			var individualIndexes = this.Batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();

			var table = new ReportItemResultTable(this.CurrentPage);
			table.HorizontalAnchor = HorizontalAnchors.Stretch;
			table.X = 10U;
			table.Y = this.BottomY;
			table.Width = this.CurrentPage.Size.Width - 20;
			var headers = new string[individualIndexes.Length + 1];
			headers[0] = AppResources.Limits;
			for (int i = 0; i < individualIndexes.Length; i++)
			{
				headers[i + 1] = this.Batch.GetColumn(individualIndexes[i]).Name;
			}

			// Collects each column's formatted statistics by column index. It also collects the
			// distinct statistic ids in first-seen order, keeping the header of the first column
			// that reports each id; those headers label the count rows.
			var limits = new Dictionary<int, List<FormattedStatistic>>();
			var statIds = new List<StatisticRowId>();
			foreach (var individualIndex in individualIndexes)
			{
				var list = Statistics.GetBatchColumnStatistics(individualIndex).GetFormattedStatistics();
				foreach (var item in list)
				{
					if (statIds.FindIndex(x => x.Id == item.Id) == -1)
					{
						statIds.Add(new StatisticRowId(item.Id, item.Header));
					}
				}
				limits[individualIndex] = list;
			}

			table.Initialise(individualIndexes.Length, 0.25f, StringAlignment.Far, headers);

			var lowLimits = new string[individualIndexes.Length];
			var highLimits = new string[individualIndexes.Length];
			var nominals = new string[individualIndexes.Length];
			var aboveHighs = new string[individualIndexes.Length];
			var belowLows = new string[individualIndexes.Length];
			var belowNominals = new string[individualIndexes.Length];
			var aboveNominals = new string[individualIndexes.Length];
			// For each column, fills the limit value and its count statistic only when that limit
			// is enabled. For example, if only column A has a high limit, highLimits is ["5 mm",
			// null] and aboveHighs holds A's value followed by null.
			for (int k = 0; k < individualIndexes.Length; k++)
			{
				var units = this.Batch.GetColumn(individualIndexes[k]).GetUnits();

				highLimits[k] = this.Batch.GetLimitEnabled(individualIndexes[k], "HighLimit") ? units.ToDisplayStringWithUnit(this.Batch.GetLimitValue(individualIndexes[k], "HighLimit")) : null;
				lowLimits[k] = this.Batch.GetLimitEnabled(individualIndexes[k], "LowLimit") ? units.ToDisplayStringWithUnit(this.Batch.GetLimitValue(individualIndexes[k], "LowLimit")) : null;
				nominals[k] = this.Batch.GetLimitEnabled(individualIndexes[k], "Nominal") ? units.ToDisplayStringWithUnit(this.Batch.GetLimitValue(individualIndexes[k], "Nominal")) : null;
				var highStat = limits[individualIndexes[k]].Find(x => x.Id == "ABOVEHIGH");
				aboveHighs[k] = this.Batch.GetLimitEnabled(individualIndexes[k], "HighLimit") ? highStat.Value : null;
				var lowStat = limits[individualIndexes[k]].Find(x => x.Id == "BELOWLOW");
				belowLows[k] = this.Batch.GetLimitEnabled(individualIndexes[k], "LowLimit") ? lowStat.Value : null;
				var nominalBelowStat = limits[individualIndexes[k]].Find(x => x.Id == "BELOWNOMINAL");
				belowNominals[k] = this.Batch.GetLimitEnabled(individualIndexes[k], "Nominal") ? nominalBelowStat.Value : null;
				var nominalAboveStat = limits[individualIndexes[k]].Find(x => x.Id == "ABOVENOMINAL");
				aboveNominals[k] = this.Batch.GetLimitEnabled(individualIndexes[k], "Nominal") ? nominalAboveStat.Value : null;
			}
			if (highLimits.Any(x => !string.IsNullOrEmpty(x)))
			{
				var header = statIds.Find(x => x.Id == "ABOVEHIGH");

				table.AddRow(this.Batch.GetRawLimitName("HighLimit"), highLimits);
				table.AddRow(header.Header, aboveHighs);
			}
			if (lowLimits.Any(x => !string.IsNullOrEmpty(x)))
			{
				// A row with a null label and empty cells separates the low group from a high
				// group above it.
				if (highLimits.Any(x => !string.IsNullOrEmpty(x)))
				{
					table.AddRow(null, new string[individualIndexes.Length]);
				}
				var header = statIds.Find(x => x.Id == "BELOWLOW");

				table.AddRow(this.Batch.GetRawLimitName("LowLimit"), lowLimits);
				table.AddRow(header.Header, belowLows);
			}
			if (nominals.Any(x => !string.IsNullOrEmpty(x)))
			{
				// The nominal group gets a separator when either a high or a low group was written
				// before it.
				if (highLimits.Any(x => !string.IsNullOrEmpty(x)) || lowLimits.Any(x => !string.IsNullOrEmpty(x)))
				{
					table.AddRow(null, new string[individualIndexes.Length]);
				}
				var headerBelow = statIds.Find(x => x.Id == "BELOWNOMINAL");
				var headerAbove = statIds.Find(x => x.Id == "ABOVENOMINAL");

				table.AddRow(this.Batch.GetRawLimitName("Nominal"), nominals);
				table.AddRow(headerBelow.Header, belowNominals);
				table.AddRow(headerAbove.Header, aboveNominals);
			}

			// Advances BottomY so that a following full-width table or the note starts below this
			// one.
			this.BottomY += table.Height + GridSpacer;
		}

		/// <summary>
		/// Adds the project table: the project name first, then one row per project label in the
		/// dictionary's value order. This table is always added, even with no labels.
		/// </summary>
		protected void AddProjectLabels()
		{
			var projectLabels = this.Batch.Project.GetLabels(0);

			var table = new ReportItemResultTable(this.CurrentPage);
			table.HorizontalAnchor = HorizontalAnchors.Right;
			table.X = this.DetailsColumnX;
			table.Y = this.DetailsY;
			table.Width = this.DetailsColumnWidth;
			table.Initialise(1, 0.5f, AppResources.Project);

			table.AddRow(AppResources.Name, new string[] { this.Batch.Project.Name });
			foreach (var item in projectLabels.Values)
			{
				table.AddRow(item.Description, new string[] { item.Value });
			}
			this.DetailsY += table.Height + GridSpacer;
		}

		/// <summary>
		/// Fills the right column from the top in a fixed order: project, batch labels, gauge, then
		/// batch details. With one charted column, statistics and limits continue down the right
		/// column. With several, they go into full-width tables from BottomY, and statistics come
		/// before limits so the limits table stacks below it. With no charted columns, neither is
		/// added.
		/// </summary>
		protected virtual void AddRightColumn()
		{
			AddProjectLabels();
			AddBatchLabels();
			AddGaugeDetails();
			AddBatchDetails();

			var individualIndexes = this.Batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();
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

		/// <summary>
		/// Lists every formatted statistic of the single charted column that has a non-empty value,
		/// one row each, then advances DetailsY.
		/// </summary>
		protected void AddStatistics()
		{
			var individualIndexes = this.Batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();

			if (individualIndexes.Length == 1)
			{
				var table = new ReportItemResultTable(this.CurrentPage);
				table.HorizontalAnchor = HorizontalAnchors.Right;
				table.X = this.DetailsColumnX;
				table.Y = this.DetailsY;
				table.Width = this.DetailsColumnWidth;
				table.Initialise(1, 0.5f, AppResources.Statistics);

				var stats = Statistics.GetBatchColumnStatistics(individualIndexes[0]).GetFormattedStatistics();
				foreach (var s in stats)
				{
					if (!string.IsNullOrEmpty(s.Value))
					{
						table.AddRow(s.Header, new string[] { s.Value });
					}
				}

				this.DetailsY += table.Height + GridSpacer;
			}
		}

		/// <summary>
		/// Builds a full-width statistics table at BottomY with one row per distinct statistic id
		/// across the charted columns and one value column per charted column. The header comes
		/// from the first column that reports each id.
		/// </summary>
		protected void AddMultiColumnStatistics()
		{
			var table = new ReportItemResultTable(this.CurrentPage);
			table.HorizontalAnchor = HorizontalAnchors.Stretch;
			table.X = 10U;
			table.Y = this.BottomY;
			table.Width = this.CurrentPage.Size.Width - 20;
			var individualIndexes = this.Batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();

			var headers = new string[individualIndexes.Length + 1];
			headers[0] = AppResources.Statistics;
			for (int i = 0; i < individualIndexes.Length; i++)
			{
				headers[i + 1] = this.Batch.GetColumn(individualIndexes[i]).Name;
			}

			var stats = new Dictionary<int, List<FormattedStatistic>>();
			var statIds = new List<StatisticRowId>();
			foreach (var individualIndex in individualIndexes)
			{
				var list = Statistics.GetBatchColumnStatistics(individualIndex).GetFormattedStatistics();
				foreach (var item in list)
				{
					if (statIds.FindIndex(x => x.Id == item.Id) == -1)
					{
						statIds.Add(new StatisticRowId(item.Id, item.Header));
					}
				}
				stats[individualIndex] = list;
			}

			string[] excludeIds =
			{
				"ABOVEHIGH",  "ABOVENOMINAL",
				"BELOWLOW", "BELOWNOMINAL"
			};

			// Exclude rows with predefined ids.
			statIds.RemoveAll(x => excludeIds.Contains(x.Id));

			table.Initialise(individualIndexes.Length, 0.25f, StringAlignment.Far, headers);

			// Add statistics to table.
			foreach (var stat in statIds)
			{
				// A column that does not report a given statistic gets an empty string, not null.
				// This keeps every row the full width; for example, an id found only in column B
				// gives ["", value].
				var values = new string[individualIndexes.Length];
				for (int i = 0; i < individualIndexes.Length; i++)
				{
					var s = stats[individualIndexes[i]].Find(x => x.Id == stat.Id);
					if (s != null)
					{
						values[i] = s.Value;
					}
					else
					{
						values[i] = "";
					}
				}
				table.AddRow(stat.Header, values);
			}

			this.BottomY += table.Height + GridSpacer;
		}

		/// <summary>
		/// Draws a framed Note box across the full width and places the note text inside it. The
		/// text is inset 2 units horizontally and starts 5 units below the frame top. The text ends
		/// 34 units above the page bottom, 4 units above the frame's lower edge.
		/// </summary>
		void AddNote()
		{
			var notesTable = new ReportItemTable(this.CurrentPage);
			notesTable.HorizontalAnchor = HorizontalAnchors.Stretch;
			notesTable.VerticalAnchor = VerticalAnchors.Stretch;
			notesTable.X = 10;
			// The note starts at the lower of y 201 (just under the histogram) and the end of the
			// details stack or full-width tables, plus 0.5. It stretches to 30 units above the page bottom. For
			// example, with a page height of 297 and DetailsY 180, the note starts at 201 with
			// height 66.
			notesTable.Y = Math.Max(201, Math.Max(this.DetailsY, this.BottomY) + 0.5f);
			notesTable.Height = CurrentPage.Size.Height - Math.Max(201, Math.Max(this.DetailsY, this.BottomY) + 0.5f) - 30;
			notesTable.Width = CurrentPage.Size.Width - 20;
			notesTable.Columns = 1;
			notesTable.Rows = 2;
			notesTable.RowHeights[0] = new Row(false, 3);
			notesTable.RowHeights[1] = new Row(true, 1);
			notesTable.ColumnWidths[0] = new Column(true, 1);
			notesTable.Cells.Add(new CellLocation(0, 0), new CellDetails(AppResources.Note, StringAlignment.Center, StringAlignment.Near, 1, 1, null, Borders.Bottom | Borders.Left | Borders.Right | Borders.Top, false, null, null, false, new FontInfo { FontStyle = FontStyle.Bold }));
			notesTable.Cells.Add(new CellLocation(1, 0), new CellDetails("", StringAlignment.Near, StringAlignment.Near, 1, 1, null, Borders.Bottom | Borders.Left | Borders.Right | Borders.Top, false, null, null, false, null));

			var text = new ReportItemNote(CurrentPage);
			text.HorizontalAnchor = HorizontalAnchors.Stretch;
			text.VerticalAnchor = VerticalAnchors.Stretch;
			text.X = 12;
			// With the example start of 201 and a page height of 297, the text starts at 206 and
			// has height 297 − 206 − 34 = 57.
			text.Y = Math.Max(201, Math.Max(this.DetailsY, this.BottomY) + 0.5f) + 5;
			text.Height = CurrentPage.Size.Height - (Math.Max(201, Math.Max(this.DetailsY, this.BottomY) + 0.5f) + 5) - 34;
			text.Width = CurrentPage.Size.Width - 24;
			text.BatchIndex = 0;
		}

		void AddSignature()
		{
			var line = new ReportItemHorizontalLine(CurrentPage);
			line.HorizontalAnchor = HorizontalAnchors.Right;
			line.VerticalAnchor = VerticalAnchors.Bottom;
			line.X = CurrentPage.Size.Width - 50;
			line.Y = CurrentPage.Size.Height - 15U;
			line.Width = 40;
			line.Height = 0U;
			line.LineColor = XmlColor.FromRgb(200, 200, 200);
		}

		/// <summary>
		/// Pairs a statistic id with the header taken from the first column that reported it. The
		/// multi-column tables use it to order and label their rows.
		/// </summary>
		private struct StatisticRowId
		{
			public StatisticRowId(string id, string header)
			{
				Id = id;
				Header = header;
			}

			public string Header { get; }
			public string Id { get; }
		}
	}
}
