/*
 * Builds a one-page summary of a single batch, with two columns above a full-width lower section.
 * GenerateReport opens the page and fixes the chart and details column geometry from the page
 * width. It then adds the header, the individuals chart on the left, the project, label, gauge and
 * batch tables on the right, the statistics and limits tables across the page, an optional note
 * and a signature line. Two running cursors carry the layout between methods: DetailsY moves down
 * the right column and BottomY down the lower section. Each table advances its cursor by its
 * height plus GridSpacer, so the order of calls decides where every table lands.
 */
using TalriZa.Portable;
using TalriZa.Portable.Helpers;
using System.Collections.Generic;
using System.Linq;

using OxyPlot;
using Xamarin.Forms;

using System;

namespace TalriZa.Model
{
    public class MultiColumnBatchSummaryReport<T> : BatchReport<T> where T : Batch
    {
        /// <summary>
        /// Vertical gap, in page units, left below each stacked table.
        /// </summary>
        protected const float GridSpacer = 4;

        /// <summary>
        /// 114 is the chart container's bottom (Y 30 plus height 80) plus GridSpacer. AddStatistics
        /// and AddLimits each move it down. It is set by this initializer, not by NewPage.
        /// </summary>
        protected float BottomY = 114;

        public MultiColumnBatchSummaryReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics)
            : base(config, batch, statistics)
        {
            CurrentPage = null;
        }

        public IBatchStatistics Statistics
        {
            // Reads from the first entry in Batches.
            get { return Batches[0].Statistics; }
        }

        protected float ChartColumnWidth { get; set; }

        protected float ChartColumnX { get; set; }

        protected float DetailsColumnWidth { get; set; }

        protected float DetailsColumnX { get; set; }

        /// <summary>
        /// Right-column cursor, reset to 30 by NewPage and advanced by each right-column table.
        /// </summary>
        protected float DetailsY { get; set; }

        public override void GenerateReport()
        {
            // Must come first because the column geometry below reads CurrentPage.Size, and
            // CurrentPage is null until NewPage runs.
            NewPage();

            ChartColumnX = 10;

            // Each column takes half the page less 12.5. On a 595-wide page the chart column spans
            // 10 to 295 and the details column 300 to 585, leaving a 5-unit gap in the middle and
            // 10 at each edge.
            ChartColumnWidth = CurrentPage.Size.Width / 2 - 12.5f;

            DetailsColumnX = CurrentPage.Size.Width / 2 + 2.5f;

            DetailsColumnWidth = CurrentPage.Size.Width / 2 - 12.5f;

            AddHeader();

            AddCharts();

            // Must run before AddNote, which places the note below the lower of DetailsY and
            // BottomY.
            AddRightColumn();

            // Statistics come before limits, so the limits table stacks below them through
            // BottomY.
            AddStatistics();

            AddLimits();

            // The note section is drawn only when the batch note differs from the empty string.
            if (Batch.Note != "")
            {
                AddNote();
            }

            AddSignature();
        }

        public override void NewPage()
        {
            base.NewPage();

            // Each new page starts the right column 30 units down, level with the top of the chart
            // container.
            DetailsY = 30;
        }

        protected void AddBatchDetails()
        {
            // see if theres a batch name
            var name = Batch.Name;

            // The table is created at the current DetailsY, and its Height is read only after all
            // rows are added, to move the cursor.
            var detailsResult = new ReportItemResultTable(CurrentPage)
            {
                HorizontalAnchor = HorizontalAnchors.Right,
                X = DetailsColumnX,
                Y = DetailsY,
                Width = DetailsColumnWidth
            };

            detailsResult.Initialise(1, 0.5f, AppResources.Batch);

            detailsResult.AddRow(AppResources.NameInGauge, new string[] { Batch.OriginalId });

            detailsResult.AddRow(AppResources.CreatedDate, new string[] { DateTimeHelper.SafeToString(Batch.CreatedDate) });

            // only display the updated date if it was updated after creation
            if (Batch.HasUpdatedDate)
            {
                detailsResult.AddRow(AppResources.UpdatedDate, new string[] { DateTimeHelper.SafeToString(Batch.UpdatedDate) });
            }

            // display reading range if we have readings
            if (Batch.HasDateTime)
            {
                detailsResult.AddRow(AppResources.FirstReadingDate, new string[] { DateTimeHelper.SafeToString(Batch.FromDate) });

                detailsResult.AddRow(AppResources.LastReadingDate, new string[] { DateTimeHelper.SafeToString(Batch.ToDate) });
            }

            // show offset values
            if (Batch.HasOffset)
            {
                string offsetText = "";

                // Builds one offset for each column used by the limits, statistics and charts.
                // Each is formatted with that column's units and joined with ", ", so three
                // columns give "A, B, C".
                int[] columns = Batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();

                for (var i = 0; i < columns.Length; i++)
                {
                    // get units for the column
                    var units = Batch.GetColumn(columns[i]).GetUnits();

                    // The separator goes only before the second and later entries, so there is no
                    // leading comma.
                    if (offsetText != "")
                    {
                        offsetText += ", ";
                    }

                    offsetText += units.ToDisplayStringWithUnit(Batch.GetOffsetValue(columns[i]));
                }

                detailsResult.AddRow(AppResources.Offset, new string[] { offsetText });
            }

            // Moves the cursor past the finished table so the next right-column table starts below
            // it.
            DetailsY += detailsResult.Height + GridSpacer;
        }

        protected void AddBatchLabels()
        {
            // Project labels are looked up by integer key and batch labels by description. The
            // whole table is skipped when the batch has no labels.
            var projectLabels = Batch.Project.GetBatchLabels(LabelTypes.BatchLabels);

            var batchLabels = Batch.GetLabels(LabelTypes.BatchLabels);

            if (batchLabels.Count > 0)
            {
                var batchReportTable = new ReportItemResultTable(CurrentPage)
                {
                    HorizontalAnchor = HorizontalAnchors.Right,
                    X = DetailsColumnX,
                    Y = DetailsY,
                    Width = DetailsColumnWidth
                };

                batchReportTable.Initialise(1, 0.5f, AppResources.Labels);

                // write the lables in project order and then any batch ones we have read that were not in the project (should not happen as we import them into the project)

                // use a for loop because we want to use the indexer and tryGetValue
                for (var i = 0; i < 5; i++)
                {
                    ProjectBatchLabel projectLabel;
                    if (projectLabels.TryGetValue(i, out projectLabel))
                    {
                        if (projectLabel.Enabled)
                        {
                            string labelValue = "";

                            BatchLabel batchLabel;
                            if (batchLabels.TryGetValue(projectLabel.Description, out batchLabel))
                            {
                                labelValue = batchLabel.Value;
                            }

                            batchReportTable.AddRow(projectLabel.Description, new string[] { labelValue });
                        }
                    }
                }

                // add any remaining labels that were not in the project labels
                foreach (var data in batchLabels)
                {
                    if (!Batch.Project.ContainsProjectBatchLabel(data.Key))
                    {
                        // only display if has value

                        if (data.Value.Value != "")
                        {
                            string value = "";

                            BatchLabel batchLabel;
                            if (batchLabels.TryGetValue(data.Key, out batchLabel))
                            {
                                value = data.Value.Value;
                            }

                            batchReportTable.AddRow(data.Key, new string[] { value });
                        }
                    }
                }

                // Only reached when the table was drawn, so an empty label set leaves DetailsY
                // unchanged.
                DetailsY += batchReportTable.Height + GridSpacer;
            }
        }

        protected virtual void AddCharts()
        {
            // The chart sits 3 units inside its container on the left, right and top (X + 3, width
            // - 6, Y 33), and height 77 brings its bottom to 110, the container's bottom.
            var individualsChart = new ReportItemIndividualsChart(CurrentPage)
            {
                Border = Borders.None,
                Title = "",
                BatchIndex = 0,
                HorizontalAnchor = HorizontalAnchors.Stretch,
                X = ChartColumnX + 3,
                Y = 33,
                Width = ChartColumnWidth - 6,
                Height = 77,
                Column = -1
            };

            // update colors to match config
            var colors = BatchCharts.GetDefaultColors();

            var colorPosition = 0;
            // Enabled columns take the default colors in turn, wrapping around with the modulo.
            // Disabled columns get a fully transparent color and use up no color. With flags true,
            // false, true and two colors, columns 0 and 2 get colors 0 and 1, and column 1 draws
            // invisibly.
            for (int i = 0; i < Config.IndividualColumns.Length; i++)
            {
                if (Config.IndividualColumns[i])
                {
                    // round robin so keep generating colors if more columns than we have defined
                    // note: does not take into account the visible columns setting
                    individualsChart.LineColors[i] = new XmlColor(colors[colorPosition % colors.Count]);
                    colorPosition++;
                }
                else
                {
                    individualsChart.LineColors[i] = new XmlColor(OxyColor.FromArgb(0, 0, 0, 0));
                }
            }

            // The container frames the chart from Y 30 to 110. It has a bold Individuals title
            // cell in row 0 and an empty bordered cell in row 1 behind the chart.
            var chartContainer = new ReportItemTable(CurrentPage)
            {
                HorizontalAnchor = HorizontalAnchors.Stretch,
                X = ChartColumnX,
                Y = 30,
                Width = ChartColumnWidth,
                Height = 80,
                Columns = 1,
                Rows = 2,
                RowHeights =
                {
                    [0] = new Row(false, 3f) ,
                    [1] = new Row(true,1f)
                },
                ColumnWidths =
                {
                    [0] = new Column(true, 1f)
                }
            };

            chartContainer.Cells.Add(new CellLocation(0, 0), new CellDetails(AppResources.Individuals, StringAlignment.Far, StringAlignment.Center, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, new FontInfo() { FontStyle = FontStyle.Bold }));
            chartContainer.Cells.Add(new CellLocation(1, 0), new CellDetails("", StringAlignment.Near, StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null));
        }

        protected void AddGaugeDetails()
        {
            // The whole gauge table is left out when the gauge type is null or empty. The PCB id
            // and serial rows are each added only when that value is present.
            if (!string.IsNullOrEmpty(Batch.GaugeType))
            {
                var gaugeDetailsResult = new ReportItemResultTable(CurrentPage)
                {
                    HorizontalAnchor = HorizontalAnchors.Right,
                    X = DetailsColumnX,
                    Y = DetailsY,
                    Width = DetailsColumnWidth
                };

                gaugeDetailsResult.Initialise(1, 0.5f, AppResources.Gauge);

                gaugeDetailsResult.AddRow(AppResources.Type, new string[] { Batch.GaugeType });

                // ignore legacy pcb ids and serial numbers
                if (!string.IsNullOrEmpty(Batch.GaugePCBId))
                {
                    gaugeDetailsResult.AddRow(AppResources.PCBSerialNumber, new string[] { Batch.GaugePCBId });
                }
                if (!string.IsNullOrEmpty(Batch.GaugeId))
                {
                    gaugeDetailsResult.AddRow(AppResources.SerialNumber, new string[] { Batch.GaugeId });
                }

                DetailsY += gaugeDetailsResult.Height + GridSpacer;
            }
        }

        protected void AddLimits()
        {
            // Full-width table at the current BottomY, with 10-unit margins at both sides.
            var limitsResult = new ReportItemResultTable(CurrentPage)
            {
                HorizontalAnchor = HorizontalAnchors.Stretch,
                X = 10,
                Y = BottomY,
                Width = CurrentPage.Size.Width - 20
            };

            var visibleColumns = Batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();

            // The header row holds the Limits title and then one name per visible column, so it is
            // one longer than visibleColumns.
            var headers = new string[visibleColumns.Length + 1];

            headers[0] = AppResources.Limits;

            // put in headers
            for (int i = 0; i < visibleColumns.Length; i++)
            {
                headers[i + 1] = Batch.GetColumn(visibleColumns[i]).Name;
            }

            // store each column statistics by column index
            Dictionary<int, List<FormattedStatistic>> columnStatistics = new Dictionary<int, List<FormattedStatistic>>();

            // Collects each distinct statistic id with its header, in first-seen order across the
            // columns. These headers become the titles of the limit count rows.
            List<StatisticRowId> statisticIds = new List<StatisticRowId>();

            // get all of the statistics headers for all columns as there may be statistics not on visible columns
            foreach (var col in visibleColumns)
            {
                var statistics = Statistics.GetBatchColumnStatistics(col).GetFormattedStatistics();

                foreach (var statisitic in statistics)
                {
                    if (statisticIds.FindIndex(x => x.Id == statisitic.Id) == -1)
                    {
                        statisticIds.Add(new StatisticRowId(statisitic.Id, statisitic.Header));
                    }
                }

                // Each column's formatted statistics are kept by column index, so the lookups
                // below reuse them.
                columnStatistics[col] = statistics;
            }

            // Sets up one data column for each visible column, with the headers built above.
            limitsResult.Initialise(visibleColumns.Length, 0.25f, StringAlignment.Far, headers);

            // row titles
            string[] high = new string[visibleColumns.Length];
            string[] low = new string[visibleColumns.Length];
            string[] nominal = new string[visibleColumns.Length];
            string[] overHigh = new string[visibleColumns.Length];
            string[] underLow = new string[visibleColumns.Length];
            string[] underNominal = new string[visibleColumns.Length];
            string[] overNominal = new string[visibleColumns.Length];

            // get the row entries
            for (int i = 0; i < visibleColumns.Length; i++)
            {
                var units = Batch.GetColumn(visibleColumns[i]).GetUnits();

                high[i] = Batch.GetLimitEnabled(visibleColumns[i], "HighLimit") ? units.ToDisplayStringWithUnit(Batch.GetLimitValue(visibleColumns[i], "HighLimit")) : null;

                low[i] = Batch.GetLimitEnabled(visibleColumns[i], "LowLimit") ? units.ToDisplayStringWithUnit(Batch.GetLimitValue(visibleColumns[i], "LowLimit")) : null;

                nominal[i] = Batch.GetLimitEnabled(visibleColumns[i], "Nominal") ? units.ToDisplayStringWithUnit(Batch.GetLimitValue(visibleColumns[i], "Nominal")) : null;

                // Count statistics are found by fixed ids among this column's own formatted
                // statistics.
                var overHighStat = columnStatistics[visibleColumns[i]].Find(x => x.Id == "ABOVEHIGH");
                overHigh[i] = Batch.GetLimitEnabled(visibleColumns[i], "HighLimit") ? overHighStat.Value : null;

                var underLowStat = columnStatistics[visibleColumns[i]].Find(x => x.Id == "BELOWLOW");
                underLow[i] = Batch.GetLimitEnabled(visibleColumns[i], "LowLimit") ? underLowStat.Value : null;

                var underNimStat = columnStatistics[visibleColumns[i]].Find(x => x.Id == "BELOWNOMINAL");
                underNominal[i] = Batch.GetLimitEnabled(visibleColumns[i], "Nominal") ? underNimStat.Value : null;

                var overNimStat = columnStatistics[visibleColumns[i]].Find(x => x.Id == "ABOVENOMINAL");
                overNominal[i] = Batch.GetLimitEnabled(visibleColumns[i], "Nominal") ? overNimStat.Value : null;
            }

            // A group appears only if at least one column has that limit enabled. Each group is
            // the limit value row followed by its count rows, titled from the collected statistic
            // headers.
            if (high.Any(x => !string.IsNullOrEmpty(x)))
            {
                var overHighStatId = statisticIds.Find(x => x.Id == "ABOVEHIGH");
                limitsResult.AddRow(Batch.GetRawLimitName("HighLimit"), high);
                limitsResult.AddRow(overHighStatId.Header, overHigh);
            }

            if (low.Any(x => !string.IsNullOrEmpty(x)))
            {
                // A blank row separates this group from an earlier one. With high and nominal
                // enabled but not low, the rows are high, above high, blank, nominal, below
                // nominal, above nominal.
                if (high.Any(x => !string.IsNullOrEmpty(x)))
                {
                    limitsResult.AddRow(null, new string[visibleColumns.Length]);
                }

                var underLowStatId = statisticIds.Find(x => x.Id == "BELOWLOW");

                limitsResult.AddRow(Batch.GetRawLimitName("LowLimit"), low);
                limitsResult.AddRow(underLowStatId.Header, underLow);
            }

            if (nominal.Any(x => !string.IsNullOrEmpty(x)))
            {
                // Nominal gets a blank row before it when either of the two groups above was
                // written.
                if (high.Any(x => !string.IsNullOrEmpty(x)) || low.Any(x => !string.IsNullOrEmpty(x)))
                {
                    limitsResult.AddRow(null, new string[visibleColumns.Length]);
                }

                var underNominalStatId = statisticIds.Find(x => x.Id == "BELOWNOMINAL");
                var overNominalStatId = statisticIds.Find(x => x.Id == "ABOVENOMINAL");

                limitsResult.AddRow(Batch.GetRawLimitName("Nominal"), nominal);
                limitsResult.AddRow(underNominalStatId.Header, underNominal);
                limitsResult.AddRow(overNominalStatId.Header, overNominal);
            }

            // Moves the lower-section cursor past the limits table, which AddNote then uses.
            BottomY += limitsResult.Height + GridSpacer;
        }

        protected void AddProjectLabels()
        {
            // The project table is always drawn. It has the project name row, then one row for
            // each project label, in the order the dictionary's values enumerate.
            var labels = Batch.Project.GetLabels(LabelTypes.LabelsAndProjects);

            var projectReportTable = new ReportItemResultTable(CurrentPage)
            {
                HorizontalAnchor = HorizontalAnchors.Right,
                X = DetailsColumnX,
                Y = DetailsY,
                Width = DetailsColumnWidth
            };

            projectReportTable.Initialise(1, 0.5f, AppResources.Project);

            projectReportTable.AddRow(AppResources.Name, new string[] { Batch.Project.Name });

            foreach (var label in labels.Values)
            {
                projectReportTable.AddRow(label.Description, new string[] { label.Value });
            }

            // Advances by 4, the same amount as GridSpacer.
            DetailsY += projectReportTable.Height + 4;
        }

        /// <summary>
        /// Each of these calls moves DetailsY, so their order is the top-to-bottom order of the
        /// tables in the right column.
        /// </summary>
        protected virtual void AddRightColumn()
        {
            AddProjectLabels();

            AddBatchLabels();

            AddGaugeDetails();

            AddBatchDetails();
        }

        protected void AddStatistics()
        {
            var statisticsResult = new ReportItemResultTable(CurrentPage)
            {
                HorizontalAnchor = HorizontalAnchors.Stretch,
                X = 10,
                Y = BottomY,
                Width = CurrentPage.Size.Width - 20
            };

            // Uses the same column selection as AddLimits, so both tables line up column for
            // column.
            var visibleColumns = Batch.GetVisibleColumnIndexesForLimitsStatisticsCharts();

            var headers = new string[visibleColumns.Length + 1];

            headers[0] = AppResources.Statistics;

            // put in headers
            for (int i = 0; i < visibleColumns.Length; i++)
            {
                headers[i + 1] = Batch.GetColumn(visibleColumns[i]).Name;
            }

            // store each column statistics by column index
            Dictionary<int, List<FormattedStatistic>> columnStatistics = new Dictionary<int, List<FormattedStatistic>>();

            List<StatisticRowId> statisticIds = new List<StatisticRowId>();

            // get all of the statistics headers for all columns as there may be statistics not on visible columns
            foreach (var col in visibleColumns)
            {
                var statistics = Statistics.GetBatchColumnStatistics(col).GetFormattedStatistics();

                foreach (var statisitic in statistics)
                {
                    if (statisticIds.FindIndex(x => x.Id == statisitic.Id) == -1)
                    {
                        statisticIds.Add(new StatisticRowId(statisitic.Id, statisitic.Header));
                    }
                }

                columnStatistics[col] = statistics;
            }

            // limits have their own section so don't display them here
            string[] excludeIds = { "ABOVEHIGH", "ABOVENOMINAL", "BELOWLOW", "BELOWNOMINAL" };

            statisticIds.RemoveAll(x => excludeIds.Contains(x.Id));

            statisticsResult.Initialise(visibleColumns.Length, 0.25f, StringAlignment.Far, headers);

            // loop for each row
            foreach (var row in statisticIds)
            {
                string[] statRow = new string[visibleColumns.Length];

                // loop collecting entry for each column and putting in array
                for (var i = 0; i < visibleColumns.Length; i++)
                {
                    var statistic = columnStatistics[visibleColumns[i]].Find(x => x.Id == row.Id);

                    if (statistic != null)
                    {
                        statRow[i] = statistic.Value;
                    }
                    else
                    {
                        statRow[i] = "";
                    }
                }

                statisticsResult.AddRow(row.Header, statRow);
            }

            // Moves the cursor so AddLimits starts below this table.
            BottomY += statisticsResult.Height + GridSpacer;
        }

        private void AddNote()
        {
            // The note box starts GridSpacer/2 below whichever of the right column or the lower
            // section ends lower, and stretches to 30 units above the page bottom. With DetailsY
            // 250 and BottomY 300 on an 842-high page, Y is 302 and Height is 510.
            var noteResult = new ReportItemTable(CurrentPage)
            {
                HorizontalAnchor = HorizontalAnchors.Stretch,
                VerticalAnchor = VerticalAnchors.Stretch,
                X = 10,
                Y = Math.Max(DetailsY, BottomY) + GridSpacer / 2,
                Height = CurrentPage.Size.Height - (Math.Max(DetailsY, BottomY) + GridSpacer / 2) - 30,
                Width = CurrentPage.Size.Width - 20,
                Columns = 1,
                Rows = 2,
                RowHeights =
                {
                    [0] = new Row(false, 3f) ,
                    [1] = new Row(true,1f)
                },
                ColumnWidths =
                {
                    [0] = new Column(true, 1f)
                },
            };

            noteResult.Cells.Add(new CellLocation(0, 0), new CellDetails("Note", StringAlignment.Far, StringAlignment.Center, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, new FontInfo() { FontStyle = FontStyle.Bold }));
            noteResult.Cells.Add(new CellLocation(1, 0), new CellDetails("", StringAlignment.Far, StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null));

            // The text item is inset 2 units at each side and starts 5 units below the box top. It
            // ends 34 above the page bottom, 4 inside the box's lower edge.
            var noteText = new ReportItemNote(CurrentPage)
            {
                HorizontalAnchor = HorizontalAnchors.Stretch,
                VerticalAnchor = VerticalAnchors.Stretch,
                X = 12,
                Y = Math.Max(DetailsY, BottomY) + GridSpacer/2+5,
                Height = CurrentPage.Size.Height - (Math.Max(DetailsY, BottomY) + GridSpacer / 2 + 5) - 34,
                Width = CurrentPage.Size.Width - 24,
                BatchIndex = 0
            };
        }

        private void AddSignature()
        {
            // A 40-wide, light grey line anchored at the bottom right. On a 595 x 842 page it runs
            // from x 545 to 585 at y 827.
            var signature = new ReportItemHorizontalLine(CurrentPage);
            signature.HorizontalAnchor = HorizontalAnchors.Right;
            signature.VerticalAnchor = VerticalAnchors.Bottom;
            signature.X = CurrentPage.Size.Width - 50;
            signature.Y = CurrentPage.Size.Height - 15;
            signature.Width = 40;
            signature.Height = 0;
            signature.LineColor = XmlColor.FromRgb(200, 200, 200);
        }

        /// <summary>
        /// Pairs a statistic id with the header used as its row title.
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
