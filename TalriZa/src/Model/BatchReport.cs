/*
 * Lays out a one-batch inspection report. The constructor puts the given batch and its statistics
 * under key 0 of Batches, which the Batch property reads back, and puts any configured logo into
 * the image cache. NewPage starts a page and places the footer, web text and logo on it. AddHeader
 * adds the title and project path to the CurrentPage that NewPage set, so NewPage must run first.
 */
using System.Drawing;

namespace TalriZa.Model
{
    public class BatchReport<T> : CustomReport, IBatchReport where T : Batch
    {
        #region Public Constructors

        public BatchReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics)
        {
            _config = config;

            // Statistics are attached as given rather than recalculated here.
            ReportBatchInfo batchInfo = new ReportBatchInfo(0, batch, "", config.UnitTypes);
            batchInfo.Statistics = statistics;

            Batches.Add(0, batchInfo);

            // An image is added to the cache only when logo data exists; otherwise the logo item
            // uses the field's initial signature.
            if (config.LogoImageData != null)
            {
                _logoSignature = ImageCache.Add(new OxyPlot.OxyImageRaw(config.LogoImageData));
            }
        }

        #endregion Public Constructors

        #region Private Fields

        private BatchReportConfig _config;
        private string _logoSignature = "";

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// The cast uses "as", so this returns null if the batch at key 0 is not a T.
        /// </summary>
        public T Batch
        {
            get { return Batches[0].Batch as T; }
        }

        public BatchReportConfig Config
        {
            get { return _config; }
        }

        public override bool NumberPages
        {
            get { return true; }
        }

        public override int PageCount
        {
            get { return Pages.Count; }
        }

        #endregion Public Properties

        #region Protected Properties

        /// <summary>
        /// Replaced by each NewPage call; AddHeader and NewPage place their items on whichever page
        /// this holds.
        /// </summary>
        protected internal ReportPage CurrentPage { get; set; }

        #endregion Protected Properties

        #region Public Methods

        /// <summary>
        /// Both text items sit in the left half of the page from X 10; the path item starts at Y
        /// 17, just below the 7-high title, and wraps within a 10-high box.
        /// </summary>
        public virtual void AddHeader()
        {
            ReportItemText reportTitle = new ReportItemText(CurrentPage)
            {
                X = 10,
                Y = 10,
                Width = CurrentPage.Size.Width / 2,
                Height = 7,
                Text = string.Format(TalriZa.Portable.AppResources.InspectionReportX, Batch.BatchTypeDescription),
                FontSize = 15
            };
            ReportItemText reportInfo = new ReportItemText(CurrentPage)
            {
                X = 10,
                Y = 17,
                Width = CurrentPage.Size.Width / 2,
                Height = 10,
                FontSize = 11,
                Text = System.IO.Path.Combine(Batch.Project.Name, Batch.PathInProject, Batch.Name) ?? "",
                WordWrap = true,
            };
        }

        /// <summary>
        /// Does nothing here; it is virtual so a derived report can override it.
        /// </summary>
        public virtual void GenerateReport() { }

        public override SizeF GetPageSize(int page)
        {
            return Pages[page].Size;
        }

        public virtual void NewPage()
        {
            CurrentPage = new ReportPage(this) { PageType = PageTypes.Default };

            ReportItemText reportFooter = new ReportItemText(CurrentPage)
            {
                X = 10,
                Y = CurrentPage.Size.Height - 20,
                Width = 90,
                Height = 10,
                HorizontalAnchor = HorizontalAnchors.Left,
                VerticalAnchor = VerticalAnchors.Bottom,
                LineAlignment = StringAlignment.Far,
                Text = TalriZa.Portable.AppResources.PoweredByGaltadex,
                FontSize = 7
            };
            // Centred by offsetting half its 100 width; on a 210-wide page it spans 55 to 155.
            ReportItemText reportWeb = new ReportItemText(CurrentPage)
            {
                X = CurrentPage.Size.Width / 2 - 50,
                Y = CurrentPage.Size.Height - 20,
                Width = 100,
                Height = 10,
                HorizontalAnchor = HorizontalAnchors.Center,
                VerticalAnchor = VerticalAnchors.Bottom,
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Far,
                Text = TalriZa.Portable.AppResources.WebAddress
            };
            // Fills the right half minus a 10 margin; on a 210-wide page X is 105 and width 95,
            // ending at 200.
            ReportItemImage reportLogo = new ReportItemImage(CurrentPage)
            {
                HorizontalAnchor = HorizontalAnchors.Right,
                X = CurrentPage.Size.Width - CurrentPage.Size.Width / 2,
                Y = 10,
                Width = CurrentPage.Size.Width / 2 - 10,
                Height = 17,
                ImageSignature = _logoSignature,
                HorizontalAlignment = ImageAlign.Far,
                VerticalAlignment = ImageAlign.Near,
            };
        }

        #endregion Public Methods
    }
}
