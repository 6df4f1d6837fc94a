using TalriZa.Model;

namespace TalriZa.PageModels
{
    /// <summary>
    /// IBatchReadingPageModelParameter
    /// </summary>
    public interface IBatchReadingPageModelParameter
    {
        /// <summary>
        /// Gets the reading.
        /// </summary>
        /// <value>
        /// The reading.
        /// </value>
        IBatchReading Reading { get; }
    }
}
