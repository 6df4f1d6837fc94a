namespace TalriZa.Model
{
    /// <summary>
    /// Print Method
    /// </summary>
    public enum PrintMethod
    {
        /// <summary>
        /// The printer
        /// </summary>
        Printer,
        /// <summary>
        /// The PDF
        /// </summary>
        PDF,
    }
}
