/*
 * Holds a fixed number rather than a value looked up from the report. It counts as configured once
 * Value is not NaN, and it formats with DecimalPoints fixed decimals.
 */
using System;
using System.Globalization;

namespace TalriZa.Model
{
	public class ValueLink : BaseLink
	{
        public int DecimalPoints { get; set; } = 2;

        public double Value { get; set; } = double.NaN;

        public ValueLink(double value, int decimalPoints)
		{
            this.Value = value;
            this.DecimalPoints = decimalPoints;
        }

		public ValueLink() { }

		public override bool IsConfigured => !Double.IsNaN(this.Value);

        public override bool IsValue => true;

        public override object Clone()
        {
			return (ValueLink)base.Clone();
        }

        public override string GetValue	(ReportPage page, bool showUnits, bool showIndicator)
		{
			var value = this.Value;

			// The format is "F" plus the count, so 3.14159 with 2 gives "3.14"; units and
			// indicator are ignored, and the current culture picks the decimal separator.
			return value.ToString($"F{DecimalPoints.ToString(CultureInfo.InvariantCulture)}");
        }

        public override bool GetValue(ReportPage page, out double value, out string unit, out int decimalPoints)
        {
            value = 0;
			unit = "";
			decimalPoints = -1;

			// In design view it reports no value, and the outputs stay at 0, empty and -1.
			if (page.ParentReport.ViewMode == ViewModes.Designing)
				return false;

			decimalPoints = this.DecimalPoints;
			value = this.Value;
            return true;
        }

		public override bool IsSame(BaseLink link)
		{
			// Never matches another link, even a ValueLink with the same value.
			return false;
		}
    }
}
