namespace TalriZa.Model
{
    /// <summary>
    /// FieldValueType enum.
    /// </summary>
    public enum FieldValueType
    {
        /// <summary>
        /// The none
        /// </summary>
        None,
        /// <summary>
        /// The text
        /// </summary>
        Text,
        /// <summary>
        /// The number
        /// </summary>
        Number,
        /// <summary>
        /// The date time
        /// </summary>
        DateTime,
    }
}
