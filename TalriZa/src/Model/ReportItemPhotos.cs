/*
 * Lays out a batch's photos one per row, drawn into an OxyPlot PDF render context. Each row has a
 * title strip, the scaled image and a comment strip. The batch is found by BatchIndex in the
 * parent report's Batches, and -1 means none, in which case Draw hatches the box. The page's
 * GetBatchStartPhoto gives this item's first photo. GetPhotoCount returns the index just past the
 * last photo shown, and GetEndPhoto records the last index per batch in a shared dictionary.
 */
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Drawing;

namespace TalriZa.Model
{
    public class ReportItemPhotos : ReportItemBase
    {
        /// <summary>
        /// Height of the comment strip; the image band is twice this shorter than the row, to leave
        /// room for the note and the title.
        /// </summary>
        private const float NoteHeight = 10;

        public ReportItemPhotos() { }

        public ReportItemPhotos(ReportPage parent) : base(parent) { }

        /// <summary>
        /// Null for -1; any other value must be a valid index into the report's Batches.
        /// </summary>
        public Batch Batch
        {
            get
            {
                if (this.BatchIndex != -1)
                {
                    return Parent.ParentReport.Batches[this.BatchIndex].Batch;
                }
                return null;
            }
        }

        public override bool ForcePageRepeat
        {
            get { return true; }
        }

        public int BatchIndex { get; set; }

        public XmlColor LineColor { get; set; }

        public float LineWidth { get; set; }

        /// <summary>
        /// Draw splits the item's height evenly among this many rows, and GetPhotoCount advances at
        /// most this many photos.
        /// </summary>
        public int Rows { get; set; }

        public override void Draw(OxyPlot.IPDFRenderContext gr)
        {
            base.Draw(gr);
            var rect = GetNormalizedRectangle(this.Rectangle);
            if (this.BatchIndex != -1)
            {
                Batch batch = Parent.ParentReport.Batches[this.BatchIndex].Batch;
                // Example: a 105-high box with 3 rows gives 35-high rows, each drawn 30 high to
                // leave a 5-unit gap.
                float rowHeight = rect.Height / this.Rows;
                // Ordered by Position, so photo indexes here count in that order.
                var photos = batch.GetPhotos(0).Values.OrderBy(x => x.Position).ToList();

                for (int rowIndex = 0; rowIndex < this.Rows; rowIndex++)
                {
                    var imgRow = new RectangleF(rect.Left, rect.Top + rowHeight * rowIndex, rect.Width, rowHeight - 5);
                    // Rows shorter than the 5-unit gap are clamped to zero height instead of going
                    // negative.
                    imgRow.Height = Math.Max(imgRow.Height, 0);
                    var rowTitle = new RectangleF(imgRow.Left, imgRow.Top, imgRow.Width, Math.Min(imgRow.Height, 5));
                    // The image band starts 7.5 below the row top, clamped to the row bottom, and
                    // is never negative; a 30-high row gives a band 10 high.
                    var rowImg = new RectangleF(imgRow.Left, Math.Min(imgRow.Bottom, imgRow.Top + 7.5f), imgRow.Width, Math.Max(0, imgRow.Height - NoteHeight - NoteHeight));
                    // The note strip is the last NoteHeight of the row, or the whole row when the
                    // row is shorter.
                    var rowNote = new RectangleF(imgRow.Left, Math.Max(imgRow.Top, imgRow.Bottom - NoteHeight), imgRow.Width, Math.Min(imgRow.Height, NoteHeight));

                    // offset by single pixel for clarity
                    rowTitle.Inflate(-1, 0);
                    rowNote.Inflate(-1, 0);

                    OxyPlot.LineStyle lineStyle = LineStyle.Solid;
                    LineJoin lineJoin = LineJoin.Miter;
                    var pen = new OxyPlot.OxyPen(this.LineColor.OxyColor, this.LineWidth, lineStyle, lineJoin);

                    //draw cell boxes
                    gr.DrawRectangle(new OxyRect(imgRow.Left, imgRow.Top, imgRow.Width, imgRow.Height), OxyColors.Transparent, this.LineColor.OxyColor, this.LineWidth);

                    // draw lines for title and note
                    gr.DrawLine(imgRow.Left, rowTitle.Bottom, imgRow.Right, rowTitle.Bottom, pen);

                    gr.DrawLine(imgRow.Left, rowNote.Top, imgRow.Right, rowNote.Top, pen);

                    // Row n shows the page's start photo for this batch plus n.
                    int photoIndex = Parent.GetBatchStartPhoto(this.BatchIndex) + rowIndex;
                    // Rows past the last photo, or 20 high or less, keep only their empty box and
                    // divider lines.
                    if (photoIndex < photos.Count && imgRow.Height > 20)
                    {
                        gr.DrawClippedText(rowNote.ToOxyRect(), new OxyPlot.ScreenPoint(rowNote.X, rowNote.Y), photos[photoIndex].Comment, OxyColors.Black, null, 7, 400, 0, OxyPlot.HorizontalAlignment.Left, OxyPlot.VerticalAlignment.Top);
                        gr.DrawClippedText(rowTitle.ToOxyRect(), new OxyPlot.ScreenPoint(rowTitle.X, rowTitle.Y + rowTitle.Height / 2), photos[photoIndex].Name, OxyColors.Black, null, 7, 400, 0, OxyPlot.HorizontalAlignment.Left, OxyPlot.VerticalAlignment.Middle);

                        var image = new TalriZaBitmapImage(photos[photoIndex].Image);
                        var size = image.GetSize(gr);
                        // scale image to fit in box
                        float ratioW = rowImg.Width / size.Width;
                        float ratioH = rowImg.Height / size.Height;
                        float ratio;
                        if (ratioH < ratioW)
                            ratio = ratioH;
                        else
                            ratio = ratioW;

                        var outW = size.Width * ratio;
                        var outH = size.Height * ratio;
                        // align in center of box
                        var posX = rowImg.X + rowImg.Width / 2 - outW / 2;
                        var posY = rowImg.Y + rowImg.Height / 2 - outH / 2;

                        image.Draw(gr, new RectangleF(posX, posY, outW, outH));
                    }
                }
            }
            else
            {
                this.DrawHatch(gr);
            }
        }


        /// <summary>
        /// Stores GetPhotoCount minus one under this item's BatchIndex; when several items share a
        /// batch, the larger value is kept.
        /// </summary>
        public override void GetEndPhoto(Dictionary<int, int> maxPhoto)
        {
            base.GetEndPhoto(maxPhoto);
            var photoEnd = this.GetPhotoCount();
            if (!maxPhoto.ContainsKey(this.BatchIndex))
            {
                maxPhoto.Add(this.BatchIndex, photoEnd - 1);
            }
            else
            {
                maxPhoto[this.BatchIndex] = Math.Max(maxPhoto[this.BatchIndex], photoEnd - 1);
            }
        }

        /// <summary>
        /// An item bound to a batch starts at 105 by 105; an unbound one uses the base size.
        /// </summary>
        public override SizeF GetInitialiseSize()
        {
            if (this.BatchIndex == -1)
                return base.GetInitialiseSize();
            return new SizeF(105, 105);
        }

        /// <summary>
        /// Advances once per row while photos remain, giving min(start + Rows, PhotoCount) when
        /// start is below PhotoCount and start otherwise; for example, start 4, Rows 3 and 6 photos
        /// give 6.
        /// </summary>
        public int GetPhotoCount()
        {
            int photoIndex = Parent.GetBatchStartPhoto(this.BatchIndex);

            if (this.BatchIndex != -1)
            {
                Batch batch = Parent.ParentReport.Batches[this.BatchIndex].Batch;

                if (photoIndex < batch.PhotoCount)
                {
                    for (int rowIndex = 1; rowIndex <= this.Rows && photoIndex < batch.PhotoCount; rowIndex++, photoIndex++)
                    {
                        if (rowIndex >= (this.Rows + 1))
                            break;
                    }
                }
            }
            return photoIndex;
        }
    }
}
