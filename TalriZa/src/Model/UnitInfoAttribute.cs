namespace TalriZa.Model
{
    using System;

    /// <summary>
    /// The class detailing the necessary information for a compatible unit
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class UnitInfoAttribute : Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reportId">The report ID</param>
        public UnitInfoAttribute(string reportId)
        {
            this.ReportId = reportId;
        }

        /// <summary>
        /// Gets the report ID
        /// </summary>
        public string ReportId { get; }
    }

    /// <summary>
    /// The TextBoxFormatsEnum.
    /// </summary>
    public static class TextBoxFormatsEnum
    {
        /// <summary>
        /// The get name method
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <returns>The <see cref="string"/>.</returns>
        public static string GetName(TextBoxFormats format)
        {
            switch (format)
            {
                case TextBoxFormats.Text:
                    return Portable.AppResources.Text;

                case TextBoxFormats.MultiLineText:
                    return Portable.AppResources.MultiLineText;

                case TextBoxFormats.Number:
                    return Portable.AppResources.Number;

                case TextBoxFormats.Date:
                    return Portable.AppResources.Date;

                case TextBoxFormats.Time:
                    return Portable.AppResources.Time;

                case TextBoxFormats.DateAndTime:
                    return Portable.AppResources.DateTime;

                case TextBoxFormats.DropDown:
                    return Portable.AppResources.DropDown;

                case TextBoxFormats.DropDownAndText:
                    return Portable.AppResources.DropDownAndText;

                default:
                    throw new Exception("Invalid TextBoxFormat");
            }
        }

        /// <summary>
        /// The get value method
        /// </summary>
        /// <param name="formatString">The format string.</param>
        /// <returns>The <see cref="TextBoxFormats"/>.</returns>
        /// <exception cref="Exception">throw exception</exception>
        public static TextBoxFormats GetValue(string formatString)
        {
            // Reverse lookup by display name, so it depends on the current language, and names
            // must be unique across formats.
            foreach (TextBoxFormats value in Enum.GetValues(typeof(TextBoxFormats)))
            {
                if (GetName(value) == formatString)
                {
                    return value;
                }
            }

            // Thrown for a null string or any name that matches no format.
            throw new Exception("Invalid TextBoxFormat");
        }
     }
}
