/*
 * Supplies fixed text: the stored string serves as both name and text value, there is no numeric
 * value, and the link counts as configured only when the string is non-empty.
 */
namespace TalriZa.Model
{
    public class TextLink : BaseLink
    {
        /// <summary>
        /// Starts as an empty string, so a link built without text reports itself as not
        /// configured.
        /// </summary>
        private string _value = "";

        public override bool IsConfigured => !string.IsNullOrEmpty(_value);
        public override bool IsValue { get { return false; } }
        public string Value { get { return _value; } set { _value = value; } }

        public TextLink(string value)
        {
            _value = value;
        }

        public TextLink()
        {
        }

        public override object Clone()
        {
            // Depends on base.Clone returning a TextLink; any other type makes the cast throw.
            TextLink link = (TextLink)base.Clone();
            return link;
        }

        public override string GetName(ReportPage page)
        {
            return _value;
        }

        public override string GetValue(ReportPage page, bool showUnits, bool showIndicator)
        {
            return _value;
        }

        public override bool GetValue(ReportPage page, out double value, out string unit, out int decimalPoints)
        {
            // Text has no numeric form, so this always returns false with 0, an empty unit and -1
            // decimals.
            value = 0.0;
            unit = "";
            decimalPoints = -1;
            return false;
        }

        public override bool IsSame(BaseLink link)
        {
            // Returns false for every link, including another TextLink with the same text.
            return false;
        }
    }
}
