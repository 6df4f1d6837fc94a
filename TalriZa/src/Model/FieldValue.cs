using System;
using System.Globalization;

namespace TalriZa.Model
{
    /// <summary>
    /// The value of a report field: text, a number with its unit and decimal places, or a date
    /// and/or time. Value holds it as stored text (numbers and times in the invariant culture);
    /// GetText formats it for the report.
    /// </summary>
    public class FieldValue
    {
        public FieldValue()
        {
        }

        public FieldValue(string value)
        {
            Type = FieldValueType.Text;
            Value = value;
        }

        public FieldValue(double value, int decimalPoints, string unit)
        {
            Type = FieldValueType.Number;
            Value = value.ToString("R", CultureInfo.InvariantCulture);
            DecimalPoints = decimalPoints;
            Unit = unit;
        }

        public FieldValue(DateTime value, FieldValueDateTimeType dateTimeType)
        {
            Type = FieldValueType.DateTime;
            Value = value.ToString("o", CultureInfo.InvariantCulture);
            DateTimeType = dateTimeType;
        }

        public FieldValueType Type { get; set; }

        public string Value { get; set; } = "";

        public int DecimalPoints { get; set; } = -1;

        public string Unit { get; set; } = "";

        public FieldValueDateTimeType DateTimeType { get; set; }

        /// <summary>
        /// Numbers are shown with their decimal places (all of them when -1) and unit, dates and
        /// times in the short form of the current culture.
        /// </summary>
        public string GetText()
        {
            if (GetNumber(out var number, out var unit, out var decimalPoints))
            {
                var text = decimalPoints < 0 ? number.ToString(CultureInfo.CurrentCulture) : number.ToString("F" + decimalPoints, CultureInfo.CurrentCulture);
                return string.IsNullOrEmpty(unit) ? text : text + " " + unit;
            }
            if (GetDateTime(out var date))
            {
                switch (DateTimeType)
                {
                    case FieldValueDateTimeType.Date:
                        return date.SafeToShortDateString();
                    case FieldValueDateTimeType.Time:
                        return date.SafeToShortTimeString();
                    default:
                        return date.SafeToShortDateString() + " " + date.SafeToShortTimeString();
                }
            }
            return Value ?? "";
        }

        public bool GetNumber(out double value, out string unit, out int decimalPoints)
        {
            unit = Unit ?? "";
            decimalPoints = DecimalPoints;
            value = 0;
            return Type == FieldValueType.Number && double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public bool GetDateTime(out DateTime value)
        {
            value = new DateTime();
            return Type == FieldValueType.DateTime && DateTime.TryParse(Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value);
        }
    }
}
