using OxyPlot;

namespace TalriZa.Model
{
	/// <summary>
	/// Class which represents a horizontal line.
	/// </summary>
	public class ReportItemHorizontalLine : ReportItemBase
	{
		#region Public Properties

		/// <summary>
		/// Gets or sets the line color.
		/// </summary>
		/// <value>The line color.</value>
		public XmlColor LineColor { get; set; } = XmlColor.FromRgb(0, 0, 0);

		/// <summary>
		/// Gets or sets the width of the line.
		/// </summary>
		public double LineThickness { get; set; } = 0.1;

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportItemHorizontalLine"/> class.
        /// </summary>
        public ReportItemHorizontalLine()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportItemHorizontalLine"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public ReportItemHorizontalLine(ReportPage parent)
            : base(parent)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Draws the item at its correct position on the specified device.
        /// </summary>
        /// <param name="gr">The device.</param>
        public override void Draw(IPDFRenderContext gr)
		{
			base.Draw(gr);

            // The end point adds only Width, so the line stays horizontal whatever the Height.
            // The default pen is black at 0.1
            // thickness.
            gr.DrawLine(X, Y, X + Width, Y, new OxyPen(LineColor.OxyColor, LineThickness), false);
        }

        #endregion Public Methods
    }
}
