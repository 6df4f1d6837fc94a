using OxyPlot;

namespace TalriZa.Model
{
    /// <summary>
    /// IBatchReport
    /// </summary>
    public interface IBatchReport
    {
        /// <summary>
        /// Gets the page count.
        /// </summary>
        /// <value>
        /// The page count.
        /// </value>
        int PageCount { get; }
        /// <summary>
        /// Draws the page.
        /// </summary>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="gr">The gr.</param>
        void DrawPage(int pageNumber, IPDFRenderContext gr);
        /// <summary>
        /// Generates the report.
        /// </summary>
        void GenerateReport();
    }
}
