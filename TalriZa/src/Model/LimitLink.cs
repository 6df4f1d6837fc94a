/*
 * Resolves a report link to one limit (high, low or nominal) of one column of a batch in the
 * parent report. The name comes from the batch's raw limit name. The value is the limit converted
 * through the report's units for that column, returned either as text or as a number with its unit
 * and decimal resolution. A disabled limit gives "-" as text, or false with default outputs.
 * LimitTypeToString maps the enum to the string key used in every batch lookup.
 */
using System;

namespace TalriZa.Model
{
    public class LimitLink : BaseLink
    {
        public override bool IsValue => true;
        public int BatchIndex { get; set; }
        public int BatchColumn { get; set; }
        public LimitTypes Limit { get; set; }

        public LimitLink(int batchIndex, int batchColumn, LimitTypes limit)
        {
            BatchIndex = batchIndex;
            BatchColumn = batchColumn;
            Limit = limit;
        }

        public LimitLink()
        {
        }

        public override string GetName(ReportPage page)
        {
            // The name depends only on the batch and the limit type, not on BatchColumn.
            return page.ParentReport.Batches[BatchIndex].Batch.GetRawLimitName(LimitTypeToString(Limit));
        }

        public override string GetValue(ReportPage page, bool showUnits, bool showIndicator)
        {
            Batch batch = page.ParentReport.Batches[BatchIndex].Batch;
            if (batch.GetLimitEnabled(BatchColumn, LimitTypeToString(Limit)))
            {
                BaseUnits units = page.ParentReport.Batches[BatchIndex].GetUnits(BatchColumn);
                if (showUnits)
                    return units.ToDisplayStringWithUnit(batch.GetLimitValue(BatchColumn, LimitTypeToString(Limit)));
                return units.ToDisplayString(batch.GetLimitValue(BatchColumn, LimitTypeToString(Limit)));
            }
            // A disabled limit shows as a dash rather than a value.
            return "-";
        }

        public override bool GetValue(ReportPage page, out double value, out string unit, out int decimalPoints)
        {
            Batch batch = page.ParentReport.Batches[BatchIndex].Batch;
            if (batch.GetLimitEnabled(BatchColumn, LimitTypeToString(Limit)))
            {
                BaseUnits units = page.ParentReport.Batches[BatchIndex].GetUnits(BatchColumn);
                value = units.ToDisplayValue(batch.GetLimitValue(BatchColumn, LimitTypeToString(Limit)));
                unit = units.DisplayUnit.ShortName;
                decimalPoints = units.DisplayUnit.Resolution;
                return true;
            }
            // When the limit is disabled, the outputs are set to 0, an empty unit and -1 decimals
            // before returning false.
            value = 0.0;
            unit = "";
            decimalPoints = -1;
            return false;
        }

        public override bool IsSame(BaseLink link)
        {
            LimitLink check = link as LimitLink;
            // Two links match only when the base check passes and batch index, column and limit
            // type are all equal.
            return check != null && base.IsSame(link) && BatchIndex == check.BatchIndex && BatchColumn == check.BatchColumn && Limit == check.Limit;
        }

        public override bool UsesBatch(ReportPage page, int batchIndex)
        {
            return BatchIndex == batchIndex;
        }

        /// <summary>
        /// Any limit type other than the three handled throws. This runs on every name and value
        /// request, so an unmapped value fails at render time.
        /// </summary>
        private static string LimitTypeToString(LimitTypes limitType)
        {
            switch (limitType)
            {
                case LimitTypes.HighLimit:
                    return "HighLimit";
                case LimitTypes.LowLimit:
                    return "LowLimit";
                case LimitTypes.NominalLimit:
                    // The nominal limit uses the key "Nominal", not "NominalLimit".
                    return "Nominal";
                default:
                    throw new Exception("Invalid Limit Type");
            }
        }
    }
}
