/*
 * Points a report field at one statistic of one column in one batch of the parent report. GetName
 * and both GetValue overloads go through GetFormatted, which fetches that column's formatted
 * statistics and picks the entry whose Id matches Statistic. These callers turn a missing entry,
 * or a missing part of one, into an empty string or a false result. IsSame and UsesBatch compare
 * links by the same coordinates.
 */
using System.Linq;

namespace TalriZa.Model
{
    public class StatisticLink : BaseLink
    {
        public StatisticLink(int batchIndex, int batchColumn, StatisticsRows statistic)
        {
            BatchIndex = batchIndex;
            BatchColumn = batchColumn;
            Statistic = statistic;
        }

        /// <summary>
        /// Leaves BatchIndex and BatchColumn at 0 and Statistic at the enum default until the
        /// properties are set.
        /// </summary>
        public StatisticLink()
        {

        }

        public int BatchColumn { get; set; }
        public int BatchIndex { get; set; }

        public StatisticsRows Statistic { get; set; }

        public override string GetName(ReportPage page)
        {
            var formatted = GetFormatted(page);

			// The result is never null: no matching statistic, or one with no header, gives an
			// empty string.
			if (formatted?.Header == null)
			{
				return "";
			}

			return formatted?.Header;
        }

        public override string GetValue(ReportPage page, bool showUnits, bool showIndicator)
        {
            var formatted = GetFormatted(page);

            // Returns the preformatted Value text as it is, or an empty string when there is no
            // match or no value.
            if (formatted?.Value == null)
            {
                return "";
            }
            
            return formatted?.Value;
        }

		public override bool GetValue(ReportPage page, out double value, out string unit, out int decimalPoints)
		{
			var formatted = GetFormatted(page);

			var rawValue = formatted?.RawValue;
			var rawUnit = formatted?.RawUnit;
			var rawPoints = formatted?.RawDecimalPoint;

			// This succeeds only when all three raw parts are present. For example, an entry with
			// RawValue 12.5 and RawUnit "%" but no RawDecimalPoint returns false, with value 0, an
			// empty unit and decimalPoints -1.
			if (rawValue != null && rawPoints != null && rawUnit != null)
			{
				value = rawValue.Value;
				unit = rawUnit;
				decimalPoints = rawPoints.Value;
				return true;
			}

			value = 0;
			unit = "";
			decimalPoints = -1;
			return false;
		}

        public override bool IsSame(BaseLink link)
        {
            // Any link that is not a StatisticLink gives false. A StatisticLink must pass the base
            // comparison and also agree on batch, column and statistic.
            if (link is StatisticLink)
            {
                StatisticLink other = link as StatisticLink;
                return base.IsSame(link)
                    && BatchIndex == other.BatchIndex
                    && BatchColumn == other.BatchColumn
                    && Statistic == other.Statistic;
            }

            return false;
        }

        public override bool UsesBatch(ReportPage page, int batchIndex)
        {
            // The link depends on one batch only, so the page argument plays no part.
            return BatchIndex == batchIndex;
        }

        private FormattedStatistic GetFormatted(ReportPage page)
        {
            // Indexes the report's batch list directly, so BatchIndex must be a valid position in
            // it. The column's formatted statistics are then searched by Id, and the first match
            // wins.
            var batch = page.ParentReport.Batches[BatchIndex].Batch;
            
            var statistics = page.ParentReport.Batches[BatchIndex].Statistics.GetBatchColumnStatistics(BatchColumn).GetFormattedStatistics();

            switch (Statistic)
            {
                case StatisticsRows.Count:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "READINGCOUNT");
                case StatisticsRows.Mean:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "MEAN");
                case StatisticsRows.Maximum:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "MAXIMUM");
                case StatisticsRows.Minimum:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "MINIMUM");
                case StatisticsRows.StandardDeviation:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "SDEV");
                case StatisticsRows.PlusStandardDeviation:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "SDEVP3X");
                case StatisticsRows.NegStandardDeviation:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "SDEVN3X");
                case StatisticsRows.CoefficientOfVariation:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "COEF");
                case StatisticsRows.AboveHighLimit:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "ABOVEHIGH");
                case StatisticsRows.BelowLowLimit:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "BELOWLOW");
                case StatisticsRows.BelowNominalLimit:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "BELOWNOMINAL");
                case StatisticsRows.AboveNominalLimit:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "ABOVENOMINAL");
                case StatisticsRows.NinetyPercentOfLimit:
                    // These two cases use nameof, so the Id they look for is the enum member name
                    // itself.
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ nameof(StatisticsRows.NinetyPercentOfLimit));
                case StatisticsRows.NumberBelowNinetyPercent:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ nameof(StatisticsRows.NumberBelowNinetyPercent));
                case StatisticsRows.RuleOne:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "RuleOne");
                case StatisticsRows.RuleTwo:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "RuleTwo");
                case StatisticsRows.RuleThree:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "RuleThree");
                case StatisticsRows.RuleFour:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "RuleFour");
				case StatisticsRows.RuleCheck:
					return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "RuleCheck");
                case StatisticsRows.ADFT:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "ADFT");
                case StatisticsRows.ADFTPass:
                    return statistics.FirstOrDefault(x => x.Id == /* T: Statistics row header */ "ADFTPass");
                // A Statistic value with no case here gives null, which the callers above turn
                // into an empty string or a false result.
                default:
                    return null;
            }
        }
    }
}
