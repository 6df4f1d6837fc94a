/*
 * Names a report field and reads that field's text or number from the page's parent report, so its
 * value is whatever the report holds for the name when asked.
 */
namespace TalriZa.Model
{
    /// <summary>
    /// A link to a report field: its name, and the value filled in for it.
    /// </summary>
    public class FieldLink : BaseLink
    {
        public FieldLink(string fieldName)
        {
            FieldName = fieldName;
        }

        public FieldLink()
        {
        }

        public string FieldName { get; set; } = "";

        /// <summary>
        /// A link with an empty name, as the parameterless constructor leaves it, counts as not set
        /// up.
        /// </summary>
        public override bool IsConfigured => !string.IsNullOrEmpty(FieldName);

        public override string GetName(ReportPage page)
        {
            return FieldName;
        }

        public override string GetValue(ReportPage page, bool showUnits, bool showIndicator)
        {
            return page.ParentReport.GetFieldText(FieldName);
        }

        public override bool GetValue(ReportPage page, out double value, out string unit, out int decimalPoints)
        {
            return page.ParentReport.GetFieldNumber(FieldName, out value, out unit, out decimalPoints);
        }

        public override bool IsSame(BaseLink link)
        {
            // Equal only to another field link that the base also judges equal and that names the
            // same field.
            return link is FieldLink fieldLink && base.IsSame(link) && fieldLink.FieldName == FieldName;
        }

        public override bool UsesFieldName(ReportPage page, string fieldName)
        {
            return FieldName == fieldName;
        }
    }
}
