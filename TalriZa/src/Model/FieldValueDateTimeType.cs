namespace TalriZa.Model
{
    /// <summary>
    /// Field Value Date Time Type
    /// </summary>
    public enum FieldValueDateTimeType
    {
        /// <summary>
        /// The both
        /// </summary>
        Both,
        /// <summary>
        /// The date
        /// </summary>
        Date,
        /// <summary>
        /// The time
        /// </summary>
        Time,
    }
}
