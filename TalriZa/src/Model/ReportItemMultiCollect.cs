using System;
using OxyPlot;
using System.Drawing;

namespace TalriZa.Model
{
/// <summary>
/// Report item that show a multi collect image with its reading points
/// </summary>
public class ReportItemMultiCollect : ReportItemBase
{
	/// <summary>
	/// Item size
	/// </summary>
    private const float ImageItemSize = 200;
        
    public ReportItemMultiCollect()
    {
    }
    public ReportItemMultiCollect(ReportPage parent) : base(parent)
    {
    }

    /// <summary>
    /// Gets batch
    /// </summary>
    public Batch Batch
    {
        get
        {
            if (BatchIndex != -1)
                return Parent.ParentReport.Batches[BatchIndex].Batch;
            else
                return null;
        }
    }

    /// <summary>
    /// Batch index
    /// </summary>
    public int BatchIndex { get; set; }

    /// <summary>
    /// Check if item has to be deleted with batch
    /// </summary>
    /// <param name="batchIndex">deleted batch index</param>
    /// <returns>True if the item has to be deleted</returns>
    public override bool DeleteBatch(int batchIndex)
    {
        if (BatchIndex == batchIndex)
            return false;
        else
            return true;
    }

    /// <summary>
    /// Draw item contents
    /// </summary>
    /// <param name="gr">Graphics context</param>
    public override void Draw(IPDFRenderContext gr)
    {
        // Draw base
        base.Draw(gr);

        // Draw bounds
        RectangleF DrawBounds = ReportItemBase.GetNormalizedRectangle(this.Rectangle);

        // get multi collect object
        MultiCollect multiCollect = Batch?.MultiCollect;

        // get batch
        Batch batch = Batch;

        // If there is an image and the area is big enough
        if (multiCollect != null && multiCollect.Image != null && batch != null && DrawBounds.Width > 1 && DrawBounds.Height > 25)
        {
            // Get bounds            
            float DrawWidth = DrawBounds.Width;
            // 20 units of height are held back from the fit, so the image never reaches the top or
            // bottom edge of the item.
            float DrawHeight = DrawBounds.Height - 20;

            // Calculate dimensions
            double ImageWidth;
            double ImageHeight;

            OxyImageRaw oxyImage = null;
            
            // Image rectangle
            double zoom = 0;
            float ImageX;
            float ImageY;
            if (multiCollect.Image.Length != 0)
            {
                oxyImage = new OxyImageRaw(multiCollect.Image);
                    
                // Calculate dimensions
                double FitWidth = (double)DrawWidth / oxyImage.Width;
                double FitHeight = (double)DrawHeight / oxyImage.Height;
                // The smaller of the two scale factors keeps the aspect ratio and fits the whole
                // image inside the area.
                zoom = FitWidth < FitHeight ? FitWidth : FitHeight;
                ImageWidth = oxyImage.Width * zoom;
                ImageHeight = oxyImage.Height * zoom;
            }
            else
            {
                // When the image bytes are empty, nothing is drawn, but a square area is still
                // used to place the markers.
                ImageWidth = Math.Min(DrawWidth, DrawHeight);
                ImageHeight = Math.Min(DrawWidth, DrawHeight);
            }
            // Image rectangle
            ImageX = (float)(DrawBounds.X + DrawBounds.Width / 2.0 - ImageWidth / 2);
            // ImageX and ImageY centre the image in the full bounds, including the 20 units held
            // back.
            ImageY = (float)(DrawBounds.Y + DrawBounds.Height / 2.0 - ImageHeight / 2);
           
            if (oxyImage != null)
                gr.DrawImage(oxyImage, ImageX, ImageY, ImageWidth, ImageHeight, 1, false);

            // Marker size grows with the drawn image: an image 400 units wide gives 2, and circles
            // use twice that as their size.
            double ReadingSize = (float)Math.Max(ImageWidth / ImageItemSize, ImageHeight / ImageItemSize);

            // Draw all readings
            int ReadingIndex = 0;
            foreach (MultiCollectArea Area in multiCollect.Areas)
            {
                // Area and reading coordinates are fractions of the image (area) and of their area
                // (reading), so markers follow the image when it is scaled.
                double areax = Area.X * ImageWidth;
                double areay = Area.Y * ImageHeight;
                double areaw = Area.Width * ImageWidth;
                double areah = Area.Height * ImageHeight;
                foreach (MultiCollectReading reading in Area.Readings)
                {
                    double x = areax + reading.X * areaw;
                    double y = areay + reading.Y * areah;

                    // Draw reading
                    string text = string.Format("{0}", ReadingIndex + 1);

                    gr.DrawCircle(ImageX + x, ImageY + y, Math.Min(ReadingSize, ReadingSize) * 2,
                        OxyColors.Blue, OxyColors.Blue, 1);

   	                float fontSize = 12;
	                // The font shrinks in steps of 0.1 until "MM" is narrower than the circle. If
	                // nothing fits, the loop ends with a size of 0 or below.
	                for (; fontSize > 0; fontSize -= 0.1f)
                        if (gr.MeasureText("MM", null, fontSize, 400).Width < Math.Min(ReadingSize, ReadingSize) * 2 * 2)
                            break;

                    // Draw text over circle
                    OxySize textSize = gr.MeasureText(text, null, fontSize, 700);
                    gr.DrawText(new ScreenPoint(ImageX + x - textSize.Width / 2, ImageY + y - textSize.Height / 2),
                        text, OxyColors.White, null, fontSize, 700, 0, HorizontalAlignment.Left, VerticalAlignment.Top, null);                            
                    ReadingIndex++;
                }
            }
        }
    }
}
}
