/*
 * Lays out a batch's photos as a report with up to two photos per page in a single column. Each
 * photo is an image placed over a bordered three-row table that holds the photo's name, an empty
 * middle row and the photo's comment. GenerateReport sorts the photos from Batch.GetPhotos(0) by
 * Position and then loops. Each pass opens a page, adds the header, and hands AddPhotos the index
 * of the next unplaced photo. AddPhotos fills that page's grid and returns the index where it
 * stopped, and with no photos no page is created.
 */
using TalriZa.Portable;
using OxyPlot;
using System.Drawing;
using System.Linq;

namespace TalriZa.Model
{
	public class BatchPhotoReport<T> : BatchReport<T> where T : Batch
    {
		private const int PhotoColumns = 1;
		private const int PhotoRows = 2;

		public BatchPhotoReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics) :
			base(config, batch, statistics)
		{
			// No page exists until GenerateReport calls NewPage, and AddPhotos reads CurrentPage,
			// so AddPhotos must only run after NewPage.
			CurrentPage = null;
		}

		public Batch Batch
        {
			get
            {
				return Batches[0].Batch;
            }
        }

		public IBatchStatistics Statistics
        {
			get
            {
                return Batches[0].Statistics;
            }
        }

        public override void GenerateReport()
        {
            var photoArray = Batch.GetPhotos(0).Values
                               .OrderBy(x => x.Position)
                               .ToArray();

            var photoListPointer = 0;

            // Each pass places at least one photo, because the first grid cell is filled whenever
            // the pointer is below Length, so the loop always ends.
            while (photoListPointer < photoArray.Length)
            {
                NewPage();
                AddHeader();

                photoListPointer = AddPhotos(photoListPointer, photoArray);
            }
        }

        private int AddPhotos(int startRow, BatchPhoto[] photoArray)
        {
            // With a page 595 wide and 842 high, each slot is (595 - 20) / 1 = 575 wide and (842 -
            // 50 - 2.5) / 2 = 394.75 high, with a 2.5 gap between the two rows.
            var photoWidth = ((CurrentPage.Size.Width - 20f - PhotoColumns * 0f) / PhotoColumns);
            var photoHeight = ((CurrentPage.Size.Height - 50f - (PhotoRows - 1) * 2.5f) / PhotoRows);

            var photoListPointer = startRow;

            for (var photoRow = 0; photoRow < PhotoRows; photoRow++)
            {
                for (var photoColumn = 0; photoColumn < PhotoColumns; photoColumn++)
                {
                    // This uses continue rather than break, so once the photos run out the
                    // remaining slots on the last page stay empty.
                    if (photoListPointer >= photoArray.Length)
                        continue;

					// The image starts 5 inside the table's corner and is 10 narrower and 19
					// shorter than the table. Its top edge therefore falls 2 below the 3-high name
					// row and its bottom edge 2 above the 12-high comment row, so it sits over the
					// empty middle row.
					var photoReportImage = new ReportItemImage(CurrentPage)
					{
						HorizontalAnchor = HorizontalAnchors.Resize,
						VerticalAnchor = VerticalAnchors.Resize,
						X = 10f + photoColumn * photoWidth + photoColumn * 2.5f + 5,
						Y = 30f + photoRow * photoHeight + photoRow * 2.5f + 5,
						Width = photoWidth - 10,
						Height = photoHeight - 19,
						ImageSignature = ImageCache.Add(new OxyImageRaw(photoArray[photoListPointer].Image)),
					};

                    var item = new ReportItemTable(CurrentPage)
                    {
                        HorizontalAnchor = HorizontalAnchors.Resize,
                        VerticalAnchor = VerticalAnchors.Resize,
                        X = 10f + photoColumn * photoWidth + photoColumn * 2.5f,
                        Y = 30f + photoRow * photoHeight + photoRow * 2.5f,
                        Width = photoWidth,
                        Height = photoHeight,
                        Columns = 1,
                        Rows = 3,
                    };

                    item.RowHeights[0] = new Row(false, 3);
                    item.RowHeights[1] = new Row(true, 1);
                    item.RowHeights[2] = new Row(false, 12);
                    item.ColumnWidths[0] = new Column(true, 1);

                    // The last two integer arguments are row span and column span, as their use
                    // with comment spans in ReportItemReadings shows, so the name is a single bold
                    // cell aligned far.
                    item.Cells.Add(new CellLocation(0, 0), new CellDetails(photoArray[photoListPointer].Name, StringAlignment.Far, StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, new FontInfo { FontStyle = FontStyle.Bold }));
                    item.Cells.Add(new CellLocation(1, 0), new CellDetails("", StringAlignment.Near, StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, new FontInfo { FontStyle = FontStyle.Bold }));
                    item.Cells.Add(new CellLocation(2, 0), new CellDetails(photoArray[photoListPointer].Comment, StringAlignment.Near, StringAlignment.Near, 1, 2, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom, false, null, null, false, null));

                    photoListPointer++;
                }
            }

            return photoListPointer;
        }
    }
}
