using OxyPlot;

namespace TalriZa.Model
{
    /// <summary>
    /// Histogram of one batch, drawn with the same viewport mapping as the individuals chart.
    /// </summary>
    public class ReportItemHistogramChart : ReportItemBox
    {
        /// <summary>
        /// The screen chart width in points
        /// </summary>
        private const int PointsChartWidth = 480;

        /// <summary>
        /// Gets or sets the printing title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; } = "";

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportItemHistogramChart"/> class.
        /// </summary>
        public ReportItemHistogramChart()
        {
            LineColor = XmlColor.FromRgb(224, 224, 224);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportItemHistogramChart"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public ReportItemHistogramChart(ReportPage parent)
            : base(parent)
        {
            LineColor = XmlColor.FromRgb(224, 224, 224);
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets the index of the batch which this item points to.
        /// </summary>
        /// <value>The index of the batch.</value>
        public int BatchIndex { get; set; }

        /// <summary>
        /// Gets or sets the index of the column, to only display individual from one of the columns.
        /// </summary>
        /// <value>
        /// The index of the column.
        /// </value>
        public int Column { get; set; }

        /// <summary>
        /// Gets a value indicating whether [forces the page to repeat]. When expanding a report to fit additional data, a page which is repeatable will be printed again for the next page of data if it exists. Otherwise, the page will only be printed when the report reaches the page and contains data to be printed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [page repeatable]; otherwise, <c>false</c>.
        /// </value>
        public override bool ForcePageRepeat
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to [hide chart].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [hide chart]; otherwise, <c>false</c>.
        /// </value>
        public bool HideChart { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to [hide legend].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [hide legend]; otherwise, <c>false</c>.
        /// </value>
        public bool HideLegend { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use same scale as chart].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [use same scale as chart]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowRange { get; set; }

        #endregion Public Properties

        #region Protected Properties

        /// <summary>
        /// Gets the batch.
        /// </summary>
        /// <value>
        /// The batch.
        /// </value>
        protected Batch Batch
        {
            get
            {
                // BatchIndex -1 leaves Batch and BatchStatistics null for the chart builder.
                if (BatchIndex != -1)
                {
                    return Parent.ParentReport.Batches[BatchIndex].Batch;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the batch statistics.
        /// </summary>
        /// <value>
        /// The batch statistics.
        /// </value>
        protected IBatchStatistics BatchStatistics
        {
            get
            {
                if (BatchIndex != -1)
                {
                    return Parent.ParentReport.Batches[BatchIndex].Statistics;
                }

                return null;
            }
        }

        #endregion Protected Properties

        #region Public Methods

        /// <summary>
        /// Deletes the batch with the specified index.
        /// </summary>
        /// <param name="batchIndex">Index of the batch.</param>
        public override bool DeleteBatch(int batchIndex)
        {
            // Returns false when this chart pointed at the deleted batch; any other index returns
            // true.
            if (batchIndex == BatchIndex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Draws the item at its correct position on the specified device.
        /// </summary>
        /// <param name="gr">The device.</param>
        public override void Draw(IPDFRenderContext gr)
        {
            base.Draw(gr);

            // The view port height in points.
            double pointsHeight = PointsChartWidth * (MMToPoints(Height) / MMToPoints(Width));
            // The mm rectangle is mapped onto a logical canvas 480 points wide, with the height
            // scaled to keep the aspect ratio. For example, 80 by 60 mm gives 480 by 360. Width
            // must be non-zero.
            gr.SetViewport(MMToPoints(X), MMToPoints(Y), MMToPoints(Width), MMToPoints(Height),
                PointsChartWidth, pointsHeight, false);
            // The viewport is restored in finally even if building or rendering the chart throws.
            try
            {
                TalriZa.Portable.Helpers.BatchCharts charts = new TalriZa.Portable.Helpers.BatchCharts(Batch, BatchStatistics);
                // Column is passed through unchanged, including -1.
                charts.HistogramColumn = this.Column;

                OxyPlot.PlotModel plotModel = charts.GetHistogramPlotModel();
                ((IPlotModel)plotModel).Update(true);
                ((IPlotModel)plotModel).Render(gr, PointsChartWidth, pointsHeight);
            }
            finally
            {
                gr.RestoreViewport();
            }
        }

        public double MMToPoints(double mmValue)
        {
            // Converts millimetres to points at 72 / 25.4; for example, 10 mm is 28.3465 points.
            return mmValue * 2.83465;
        }

        #endregion Public Methods
    }
}
