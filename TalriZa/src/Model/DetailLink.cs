namespace TalriZa.Model
{
    /// <summary>
    /// The class detailing a measurement details link
    /// </summary>
    public class DetailLink : BaseLink
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="batchIndex">the batch index</param>
        /// <param name="statistic">the measurement detail</param>
        public DetailLink(int batchIndex, DetailRows statistic)
        {
            this.BatchIndex = batchIndex;
            this.Detail = statistic;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DetailLink()
        {
        }

        /// <summary>
        /// Gets or sets the batch index
        /// </summary>
        public int BatchIndex { get; set; }

        /// <summary>
        /// Gets or sets the detail parameter
        /// </summary>
        public DetailRows Detail { get; set; }

        /// <inheritdoc/>
        public override string GetName(ReportPage page)
        {
            // BatchIndex must be a valid index into the report's batches, or the lookup throws.
            return page.ParentReport.Batches[BatchIndex].Batch.GetDetailName(Detail);
        }

        /// <inheritdoc/>
        public override string GetValue(ReportPage page, bool showUnits = false, bool showIndicator = false)
        {
            // ShowDateOnly is taken from the report, so every detail link in a report formats
            // dates the same way.
            return page.ParentReport.Batches[BatchIndex].Batch.GetDetailValue(Detail, showUnits, showIndicator, page.ParentReport.ShowDateOnly);
        }

        /// <inheritdoc/>
        public override bool IsSame(BaseLink link)
        {
            if (link as DetailLink != null)
            {
                var dl = link as DetailLink;
                // Only equal when both the batch and the detail row match, on top of the base
                // comparison.
                return base.IsSame(link) && BatchIndex == dl.BatchIndex && Detail == dl.Detail;
            }

            return false;
        }

        /// <inheritdoc/>
        public override bool UsesBatch(ReportPage page, int batchIndex)
        {
            // Depends only on its own batch index; the page is not consulted.
            return (BatchIndex == batchIndex);
        }
    }
}
