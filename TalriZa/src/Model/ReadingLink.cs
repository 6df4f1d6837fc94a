/*
 * Resolves a report cell to one reading in one column of a batch, counted from the page's start
 * row for that batch. The Reading offset is turned into an actual row by GetIncludedReadingRow. A
 * result of -1 or a row at or past RowCount yields "-" or false. GetName builds header text from
 * the chosen header option and falls back to reading numbers when the batch lacks date or time
 * data. ReadingLinkHeaderOptionsEnum supplies the display names returned by GetHeaderOptions.
 * GetMaxRow records, per batch index, the furthest display row any link needs.
 */
using System;
using System.Collections.Generic;
using TalriZa.Portable;

namespace TalriZa.Model
{
    public static class ReadingLinkHeaderOptionsEnum
    {
        /// <summary>
        /// Any option not listed throws, so adding an enum value requires a case here.
        /// </summary>
        public static string GetName(ReadingLinkHeaderOptions header)
        {
            switch (header)
            {
                case ReadingLinkHeaderOptions.ReadingNumberWithBatch:
                    return AppResources.ReadingNumberWithBatchName;
                case ReadingLinkHeaderOptions.ReadingNumberOnly:
                    return AppResources.ReadingNumber;
                case ReadingLinkHeaderOptions.DateTimeWithBatch:
                    return AppResources.DateTimeWithBatchName;
                case ReadingLinkHeaderOptions.DateTimeOnly:
                    return AppResources.DateTime;
                case ReadingLinkHeaderOptions.RelativeTimeWithBatch:
                    return AppResources.RelativeTimeWithBatchName;
                case ReadingLinkHeaderOptions.RelativeTimeOnly:
                    return AppResources.RelativeTimeOnly;
                default:
                    throw new Exception("Unexpected ReadingLinkHeaderOptions");
            }
        }
    }
    public class ReadingLink : BaseLink
    {
        public override bool IsValue => true;
        public int BatchIndex { get; set; }
        public int BatchColumn { get; set; }
        public int Reading { get; set; }

        public ReadingLink(int batchIndex, int batchColumn, int reading)
        {
            BatchIndex = batchIndex;
            BatchColumn = batchColumn;
            Reading = reading;
        }

        public ReadingLink()
        {
        }

        public override List<string> GetHeaderOptions()
        {
            List<string> options = new List<string>();
            // Enum.GetValues returns values ordered by their underlying numbers, so the name list
            // follows that order.
            foreach (ReadingLinkHeaderOptions option in Enum.GetValues(typeof(ReadingLinkHeaderOptions))) {
                options.Add(ReadingLinkHeaderOptionsEnum.GetName(option));
            }
            return options;
        }

        public override void GetMaxRow(ReportPage page, Dictionary<int, int> maxRow)
        {
            Batch batch = page.ParentReport.Batches[BatchIndex].Batch;
            int startRow = page.GetBatchStartRow(BatchIndex);
            int displayRow = batch.GetIncludedReadingRow(startRow, Reading);
            // An offset that maps to no included reading counts as RowCount, one past the last
            // row.
            if (displayRow == -1) {
                displayRow = batch.RowCount;
            }
            // Keeps the largest row per batch across all links sharing the dictionary. The first
            // link seen for a batch creates its entry.
            if (maxRow.TryGetValue(BatchIndex, out int currentMax)) {
                maxRow[BatchIndex] = Math.Max(currentMax, displayRow);
            } else {
                maxRow[BatchIndex] = displayRow;
            }
        }

        public override string GetName(ReportPage page)
        {
            int startRow = page.GetBatchStartRow(BatchIndex);
            Batch batch = page.ParentReport.Batches[BatchIndex].Batch;
            // lastIncluded is used only by the reading-number labels, which show lastIncluded +
            // Reading + 1. For example, lastIncluded 9 and Reading 0 give "#10".
            int lastIncluded = batch.GetLastIncluded(startRow);
            int headerType = HeaderType;
            IBatchReading reading = null;
            int readingStartRow = page.GetBatchStartRow(BatchIndex);
            // The reading is looked up only when the page's start row lies inside the batch.
            // Otherwise it stays null.
            if (readingStartRow < page.ParentReport.Batches[BatchIndex].Batch.RowCount) {
                int displayRow = batch.GetIncludedReadingRow(readingStartRow, Reading);
                if (displayRow != -1 && displayRow < batch.RowCount) {
                    reading = batch.GetReading(displayRow);
                }
            }
            // Without a reading, or when the batch has neither date nor relative time, both
            // date-time options fall back to their reading-number forms.
            if (reading == null || (!page.ParentReport.Batches[BatchIndex].Batch.HasDateTime && !page.ParentReport.Batches[BatchIndex].Batch.HasRelativeTime))
            {
                if (HeaderType == (int)ReadingLinkHeaderOptions.DateTimeWithBatch) {
                    headerType = (int)ReadingLinkHeaderOptions.ReadingNumberWithBatch;
                } else if (HeaderType == (int)ReadingLinkHeaderOptions.DateTimeOnly) {
                    headerType = (int)ReadingLinkHeaderOptions.ReadingNumberOnly;
                }
            } else if (page.ParentReport.Batches[BatchIndex].Batch.HasRelativeTime) {
                if (HeaderType == (int)ReadingLinkHeaderOptions.RelativeTimeWithBatch) {
                    headerType = (int)ReadingLinkHeaderOptions.RelativeTimeWithBatch;
                } else if (HeaderType == (int)ReadingLinkHeaderOptions.RelativeTimeOnly) {
                    headerType = (int)ReadingLinkHeaderOptions.RelativeTimeOnly;
                }
            }
            // DateTimeWithBatch also falls back to the reading number when the batch lacks date
            // time, even if it has relative time.
            if (reading == null || !page.ParentReport.Batches[BatchIndex].Batch.HasDateTime) {
                if (HeaderType == (int)ReadingLinkHeaderOptions.DateTimeWithBatch) {
                    headerType = (int)ReadingLinkHeaderOptions.ReadingNumberWithBatch;
                }
            }
            switch (headerType)
            {
                case (int)ReadingLinkHeaderOptions.ReadingNumberWithBatch:
                    return $"{page.ParentReport.Batches[BatchIndex].Description} (#{lastIncluded + Reading + 1})";
                case (int)ReadingLinkHeaderOptions.ReadingNumberOnly:
                    return $"#{lastIncluded + Reading + 1}";
                case (int)ReadingLinkHeaderOptions.DateTimeWithBatch:
                    if (reading != null)
                        return $"{page.ParentReport.Batches[BatchIndex].Description} ({reading.Time.ToString(page.ParentReport)})";
                    return "";
                case (int)ReadingLinkHeaderOptions.DateTimeOnly:
                    if (reading != null)
                        return reading.Time.ToString(page.ParentReport);
                    return "";
                case (int)ReadingLinkHeaderOptions.RelativeTimeWithBatch:
                    // Relative time is shown by treating the reading time's ticks as a TimeSpan.
                    if (reading != null)
                        return $"{page.ParentReport.Batches[BatchIndex].Description} ({new TimeSpan(reading.Time.Ticks).ToString()})";
                    return "";
                case (int)ReadingLinkHeaderOptions.RelativeTimeOnly:
                    if (reading != null)
                        return new TimeSpan(reading.Time.Ticks).ToString();
                    return "";
                default:
                    throw new Exception("Invalid ReadingLinkHeaderOptions");
            }
        }

        public override string GetValue(ReportPage page, bool showUnits, bool showIndicator)
        {
            Batch batch = page.ParentReport.Batches[BatchIndex].Batch;
            BaseUnits units = page.ParentReport.Batches[BatchIndex].GetUnits(BatchColumn);
            int startRow = page.GetBatchStartRow(BatchIndex);
            if (startRow < page.ParentReport.Batches[BatchIndex].Batch.RowCount) {
                int displayRow = batch.GetIncludedReadingRow(startRow, Reading);
                if (displayRow != -1 && displayRow < batch.RowCount) {
                    IBatchReading reading = batch.GetReading(displayRow);
                    // Only readings flagged IncludeInStats produce a value. Any other reading
                    // shows as "-".
                    if ((reading.Flags & BatchReadingFlags.IncludeInStats) != 0) {
                        string readingValue;
                        if (showUnits) {
                            readingValue = units.ToDisplayStringWithUnit(reading[BatchColumn]);
                        } else {
                            readingValue = units.ToDisplayString(reading[BatchColumn]);
                        }
                        // Comparisons use display-unit values. " ↥" is appended when the reading
                        // exceeds an enabled high limit, and " ↧" when it is below an enabled low
                        // limit.
                        if (showIndicator) {
                            if (batch.GetLimitEnabled(BatchColumn, "HighLimit") &&
                                units.DisplayUnit.CompareStatistic(units.ToDisplayValue(reading[BatchColumn]), units.ToDisplayValue(batch.GetLimitValue(BatchColumn, "HighLimit"))) > 0) {
                                readingValue += " ↥";
                            }
                            if (batch.GetLimitEnabled(BatchColumn, "LowLimit") &&
                                units.DisplayUnit.CompareStatistic(units.ToDisplayValue(reading[BatchColumn]), units.ToDisplayValue(batch.GetLimitValue(BatchColumn, "LowLimit"))) < 0) {
                                readingValue += " ↧";
                            }
                        }
                        return readingValue;
                    }
                }
            }
            return "-";
        }

        public override bool GetValue(ReportPage page, out double value, out string unit, out int decimalPoints)
        {
            Batch batch = page.ParentReport.Batches[BatchIndex].Batch;
            // Outputs are preset so every false return leaves 0, an empty unit and -1 decimals.
            value = 0.0;
            unit = "";
            decimalPoints = -1;
            BaseUnits units = page.ParentReport.Batches[BatchIndex].GetUnits(BatchColumn);
            int startRow = page.GetBatchStartRow(BatchIndex);
            if (startRow < page.ParentReport.Batches[BatchIndex].Batch.RowCount) {
                int displayRow = batch.GetIncludedReadingRow(startRow, Reading);
                if (displayRow != -1 && displayRow < batch.RowCount) {
                    IBatchReading reading = batch.GetReading(displayRow);
                    // A NaN reading is also rejected here, even when it is included in statistics.
                    if ((reading.Flags & BatchReadingFlags.IncludeInStats) != 0 && !double.IsNaN(reading[BatchColumn])) {
                        value = units.ToDisplayValue(reading[BatchColumn]);
                        unit = units.DisplayUnit.ShortName;
                        decimalPoints = units.DisplayUnit.Resolution;
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool IsSame(BaseLink link)
        {
            ReadingLink check = link as ReadingLink;
            // Two links match only when the base check passes and batch index, column and reading
            // offset are all equal.
            return check != null && base.IsSame(link) && BatchIndex == check.BatchIndex && BatchColumn == check.BatchColumn && Reading == check.Reading;
        }

        public override bool UsesBatch(ReportPage page, int batchIndex)
        {
            return BatchIndex == batchIndex;
        }
    }
}
