/*
 * Carries one statistic as display text plus its raw number, decimal places and unit.
 */
namespace TalriZa.Model
{
public class FormattedStatistic
    {
        public string Header { get; set; }
        public string Id { get; set; }
        public string Value { get; set; }
        public double? RawValue { get; set; }
        public int? RawDecimalPoint { get; set; }
        public string RawUnit { get; set; }
    }
}
