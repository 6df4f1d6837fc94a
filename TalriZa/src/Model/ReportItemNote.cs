/*
 * Renders the rich-text note of one report batch inside a borderless box. Draw loads that batch's
 * note into an RTF document tree and passes it to DrawText. DrawText walks the tree recursively,
 * laying out visible text runs left to right and wrapping them with WrapText. The pen position and
 * the tallest height on the current line are passed by reference through the whole walk, so
 * consecutive runs continue on the same line until a wrap, paragraph or line break moves the pen
 * down.
 */
namespace TalriZa.Model
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using OxyPlot;
    using RtfDomParser;

    /// <summary>
    /// The class detailing a note
    /// </summary>
    public class ReportItemNote : ReportItemBox
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ReportItemNote()
        {
            Border = Borders.None;
        }

        /// <summary>
        /// Constructor (requires parent item)
        /// </summary>
        /// <param name="parent">the parent item</param>
        public ReportItemNote(ReportPage parent)
            : base(parent)
        {
            Border = Borders.None;
        }

        /// <summary>
        /// Gets or sets the batch index to assess the note of
        /// </summary>
        public int BatchIndex { get; set; }

        /// <inheritdoc/>
        public override void Draw(IPDFRenderContext gr)
        {
            base.Draw(gr);

            // A batch index of -1 means no batch is chosen, so only the box drawn by the base
            // class appears.
            if (BatchIndex != -1)
            {
                var doc = new RTFDomDocument();
                doc.LoadRTFText(Parent.ParentReport.Batches[BatchIndex].Batch.Note);
                float x = X;
                float y = Y;
                float maxHeight = 0;
                DrawText(gr, ref x, ref y, ref maxHeight, doc);
            }
        }

        /// <summary>
        /// Splits the text into paragraphs on newlines, then fills each line greedily with
        /// space-separated words while the measured width of the line so far plus the next word
        /// stays within pixels. Each word keeps a trailing space, and every paragraph yields at
        /// least its last pending line.
        /// </summary>
        private static List<string> WrapText(IPDFRenderContext gr, string text, double pixels, string fontFamily, double fontSize)
        {
            var lines = new List<string>();
            foreach (string par in text.Split(new string[] { "\n" }, StringSplitOptions.None))
            {
                string[] words = par.Split(new string[] { " " }, StringSplitOptions.None);
                StringBuilder sb = new StringBuilder();
                float length;
                foreach (string word in words)
                {
                    length = (float)gr.MeasureText(sb + word, fontFamily, fontSize, FontWeights.Normal).Width;
                    if (length > pixels)
                    {
                        lines.Add(sb.ToString());
                        sb.Clear();
                    }

                    sb.Append(word + " ");
                }

                if (sb.Length > 0)
                {
                    lines.Add(sb.ToString());
                }
            }

            return lines;
        }

        private void DrawText(IPDFRenderContext gr, ref float x, ref float y, ref float maxHeight, RTFDomElement element)
        {
            var t = element as RTFDomText;
            if (t != null)
            {
                if (!t.Format.Hidden)
                {
                    // Each run is wrapped against the full box width and measured with the run's
                    // own font size.
                    var lines = WrapText(gr, t.Text, Width, null, t.Format.FontSize);
                    for (var i = 0; i < lines.Count; i++)
                    {
                        var line = lines[i];
                        gr.DrawClippedText(Rectangle.ToOxyRect(), new OxyPlot.ScreenPoint(x, y), line, t.Format.TextColor.ToOxyColor(), null, t.Format.FontSize, t.Format.Bold ? OxyPlot.FontWeights.Bold : OxyPlot.FontWeights.Normal);
                        var size = gr.MeasureText(line, null, t.Format.FontSize, OxyPlot.FontWeights.Normal);
                        maxHeight = Math.Max(maxHeight, (float)size.Height);
                        x += (float)size.Width;
                        // Every wrapped line except the last ends the line. The last one ends it
                        // only once the pen has passed the right edge; otherwise the next run
                        // continues beside it.
                        if (i < lines.Count - 1 || x - X > Width)
                        {
                            y += maxHeight;
                            x = X;
                            maxHeight = 0;
                        }
                    }
                }
            }

            // Paragraph and line-break elements close the current line before their children are
            // drawn, advancing by the tallest item on it. A line holding nothing advances by zero.
            if (element as RTFDomParagraph != null || element as RTFDomLineBreak != null)
            {
                y += maxHeight;
                x = X;
                maxHeight = 0;
            }

            foreach (var elm in element.Elements)
            {
                DrawText(gr, ref x, ref y, ref maxHeight, elm);
            }
        }
    }
}
