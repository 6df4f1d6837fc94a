namespace TalriZa.Model
{
    /// <summary>
    /// Text Box Formats
    /// </summary>
    public enum TextBoxFormats
    {
        /// <summary>
        /// The text
        /// </summary>
        Text,
        /// <summary>
        /// The multi line text
        /// </summary>
        MultiLineText,
        /// <summary>
        /// The number
        /// </summary>
        Number,
        /// <summary>
        /// The date
        /// </summary>
        Date,
        /// <summary>
        /// The time
        /// </summary>
        Time,
        /// <summary>
        /// The date and time
        /// </summary>
        DateAndTime,
        /// <summary>
        /// The drop down
        /// </summary>
        DropDown,
        /// <summary>
        /// The drop down and text
        /// </summary>
        DropDownAndText,
    }
}
