using System.Linq;
using OxyPlot;

namespace TalriZa.Model
{
    /// <summary>
    /// Class which represents a individual readings chart, this can include all of the individuals or a single column
    /// </summary>
    public class ReportItemIndividualsChart : ReportItemBox
    {
        /// <summary>
        /// The screen chart width in points
        /// </summary>
        private const int PointsChartWidth = 480;

        /// <summary>
        /// Gets or sets the series colors.
        /// </summary>
        /// <value>
        /// The series colors.
        /// </value>
        public SerializableDictionary<int, XmlColor> LineColors { get; set; } = new SerializableDictionary<int, XmlColor>();

        /// <summary>
        /// Gets or sets the printing title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; } = "";

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportItemIndividualsChart"/> class.
        /// </summary>
        public ReportItemIndividualsChart()
        {
            // Both constructors set the same light grey LineColor, so items built either way look
            // alike.
            LineColor = XmlColor.FromRgb(224, 224, 224);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportItemIndividualsChart"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public ReportItemIndividualsChart(ReportPage parent)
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
                // BatchIndex -1 means no batch. Batch and BatchStatistics are then null, and the
                // chart builder receives null.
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
            // Any other batch index leaves this chart unaffected and returns true.
            if (batchIndex == BatchIndex)
            {
                return false;// Link no longer exists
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
            // The item's mm rectangle is mapped onto a logical canvas 480 points wide, with the
            // height keeping the aspect ratio. For example, 100 by 50 mm gives 480 by 240. Width
            // must be non-zero for the ratio to be finite.
            gr.SetViewport(MMToPoints(X), MMToPoints(Y), MMToPoints(Width), MMToPoints(Height), PointsChartWidth, pointsHeight, false);
            // The finally block restores the viewport even if building or rendering the chart
            // throws, so later items are not drawn in chart coordinates.
            try
            {
                TalriZa.Portable.Helpers.BatchCharts charts = new TalriZa.Portable.Helpers.BatchCharts(Batch, BatchStatistics);
                for (int x = 0; x < charts.VisibleIndividualsColumns.Length; x++)
                {
                    // With Column -1, every column whose LineColors entry is visible is shown, so
                    // LineColors needs a key for each column index. Otherwise only the chosen
                    // column is visible.
                    charts.VisibleIndividualsColumns[x] = Column != -1 ? x == Column : LineColors[x].IsVisible();
                }
                // if column is not set up lines for print out
                if (this.Column == -1)
                {
                    // Only visible colours are passed, in dictionary enumeration order. When a
                    // single column is chosen, the chart keeps its default colours.
                    charts.SeriesColors = LineColors.Values.Where(x => x.IsVisible()).Select(x => x.OxyColor).ToList();
                }
                OxyPlot.PlotModel plotModel = charts.GetIndividualsPlotModel();
                ((IPlotModel)plotModel).Update(true);
                ((IPlotModel)plotModel).Render(gr, PointsChartWidth, pointsHeight);
            }
            finally
            {
                gr.RestoreViewport();
            }
        }

        /// <summary>
        /// Uses 2.83465 points per millimetre (72 / 25.4). For example, 210 mm gives about 595.3
        /// points.
        /// </summary>
        public double MMToPoints(double mmValue)
        {
            return mmValue * 2.83465;
        }

        #endregion Public Methods
    }
}
