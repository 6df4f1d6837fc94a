/*
 * A report box that draws a text string, clipped to its rectangle, through the PDF render context.
 * With WordWrap, WrapText breaks the text into lines that fit the box width, and Draw stacks them
 * from the top-left corner. Otherwise the single string is placed according to Alignment and
 * LineAlignment. Borders are off by default in both constructors.
 */
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalriZa.Model
{
    public class ReportItemText : ReportItemBox
    {
        public string FontName { get; set; }

        public ReportItemText()
        {
            Border = Borders.None;
        }

        public ReportItemText(ReportPage parent) : base(parent)
        {
            Border = Borders.None;
        }

        public string Text { get; set; }

        public StringAlignment Alignment { get; set; } = StringAlignment.Near;

        public StringAlignment LineAlignment { get; set; } = StringAlignment.Near;

        public bool WordWrap { get; set; }

        public XmlColor FontColor { get; set; } = XmlColor.FromRgb(0, 0, 0);

        public float FontSize { get; set; } = 8;

        public FontStyle FontStyle { get; set; } = FontStyle.Regular;

        public override void Draw(IPDFRenderContext gr)
        {
            // The base box is drawn first, so the text is painted on top of it.
            base.Draw(gr);

            if (this.WordWrap)
            {
                // A null Text is treated as empty so that splitting it cannot fail.
                var lines = WrapText(gr, this.Text ?? string.Empty, this.Width, null, FontSize);

                // Absolute start of the string
                double x = this.Rectangle.X;
                double y = this.Rectangle.Y;
                // Line spacing comes from measuring a sample string with letters that rise above
                // and drop below the line, so every wrapped line gets the same height.
                var height = gr.MeasureText("Aj", null, FontSize, 400, 0).Height;

                // Wrapped lines always start at the left edge; Alignment and LineAlignment apply
                // only to the unwrapped path below.
                foreach (var line in lines)
                {
                    gr.DrawClippedText(this.Rectangle.ToOxyRect(), new OxyPlot.ScreenPoint(x, y), line, this.FontColor.OxyColor, null, this.FontSize, 400);
                    y += height;
                }
            }
            else
            {
                // Absolute start of the string
                double x = this.Rectangle.X;
                double y = this.Rectangle.Y;

                var size = gr.MeasureText(this.Text, null, FontSize, 400);

                switch (this.Alignment)
                {
                    case StringAlignment.Near:
                        x = this.Rectangle.X;
                        break;
                    case StringAlignment.Far:
                        x = this.Rectangle.Right - size.Width;
                        break;
                    case StringAlignment.Center:
                        // Example: a box at X=10, 100 wide, with text 40 wide gives x = 10 + (50 −
                        // 20) = 40.
                        x = this.Rectangle.X + (this.Rectangle.Width / 2 - size.Width / 2);
                        break;
                }

                switch (this.LineAlignment)
                {
                    case StringAlignment.Near:
                        y = this.Rectangle.Y;
                        break;
                    case StringAlignment.Far:
                        y = this.Rectangle.Bottom - size.Height;
                        break;
                    case StringAlignment.Center:
                        y = this.Rectangle.Y + (this.Rectangle.Height / 2 - size.Height / 2);
                        break;
                }

                // Text that does not fit is cut off at the box edges rather than spilling outside.
                gr.DrawClippedText(this.Rectangle.ToOxyRect(), new OxyPlot.ScreenPoint(x, y), this.Text, this.FontColor.OxyColor, null, this.FontSize, 400);
            }
        }

        private static List<string> WrapText(IPDFRenderContext gr, string text, double pixels, string fontFamily, double fontSize)
        {
            List<string> result = new List<string>();

            // Explicit newlines always start a new line, and each piece is then wrapped on spaces.
            string[] originalLines = text.Split(new string[] { "\n" }, StringSplitOptions.None);

            foreach (var item in originalLines)
            {
                string[] words = item.Split(' ');
                var actualLine = new System.Text.StringBuilder();
                foreach (string word in words)
                {
                    // The width test includes the next word along with the trailing spaces already
                    // on the line. A single word wider than the box still ends up on a line of its
                    // own and is clipped when drawn.
                    if (gr.MeasureText(actualLine + word, fontFamily, fontSize, 400, 0).Width > pixels)
                    {
                        result.Add(actualLine.ToString());
                        actualLine.Clear();
                    }
                    // Every word is followed by a space, so each output line ends with a trailing
                    // space.
                    actualLine.Append(word + " ");
                }

                if (actualLine.Length > 0)
                    result.Add(actualLine.ToString());
            }

            return result;
        }
    }
}
