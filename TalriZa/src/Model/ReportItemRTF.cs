/*
 * Renders a rich-text item whose RTF can contain link fields, with the whole block aligned inside
 * the item box. Draw parses Text, then InsertFields writes each field's current link value into
 * the text just before its marker. MeasureText then sizes the laid-out block, the start point is
 * shifted for horizontal and vertical alignment, and DrawText paints the result. MeasureText and
 * DrawText walk the RTF tree with the same wrapping and line-advance rules, so the measured size
 * matches what is drawn. GetLinks finds the same field markers to answer the UsesLink and
 * UsesFieldName queries.
 */
namespace TalriZa.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using TalriZa.Extensions;
    using Newtonsoft.Json.Linq;
    using OxyPlot;
    using RtfDomParser;
    using System.Drawing;

    /// <summary>
    /// The class detailing a report rich text item
    /// </summary>
    public class ReportItemRTF : ReportItemBox
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ReportItemRTF()
        {
            Border = Borders.None;
        }

        /// <summary>
        /// Constructor (requires parent item)
        /// </summary>
        /// <param name="parent">the parent item</param>
        public ReportItemRTF(ReportPage parent)
            : base(parent)
        {
            Border = Borders.None;
        }

        /// <summary>
        /// Gets or sets the horizontal alignment
        /// </summary>
        public HorizontalAlignments HorizontalAlignment { get; set; }

        /// <summary>
        /// The detail of the text to be rendered
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Get or set the vertical alignment of the text to be rendered
        /// </summary>
        public StringAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// Starts a draw pass at the aligned origin (x, y). Here x stays fixed as the left margin
        /// for line starts, while curx and cury move with the text.
        /// </summary>
        private void DrawText(IPDFRenderContext gr, RTFDomDocument doc, float x, float y)
        {
            float curx = x;
            float cury = y;
            float maxHeight = 0;
            bool firstItem = true;
            DrawText(gr, x, y, ref curx, ref cury, ref maxHeight, RTFAlignment.Left, doc, ref firstItem);
        }

        /// <summary>
        /// Runs the layout from the item origin without drawing, tracking the furthest right edge
        /// reached in maxX.
        /// </summary>
        private SizeF MeasureText(IPDFRenderContext gr, RTFDomDocument doc)
        {
            float curx = X;
            float cury = Y;
            float maxHeight = 0;
            float maxX = 0;
            bool firstItem = true;
            MeasureText(gr, ref curx, ref cury, ref maxX, ref maxHeight, RTFAlignment.Left, doc, ref firstItem);
            // Size is the extent from the item origin: the widest line reached and the total
            // height of the lines, including the last one still open.
            return new SizeF(maxX - X, cury - Y + maxHeight);
        }

        /// <inheritdoc/>
        public override void Draw(IPDFRenderContext gr)
        {
            base.Draw(gr);
            var doc = new RTFDomDocument();
            if (!string.IsNullOrEmpty(Text))
            {
                doc.LoadRTFText(Text);
            }

            // Fields are replaced before measuring, so the size used for alignment covers the link
            // values rather than the marker text.
            this.InsertFields(doc);

            var textSize = this.MeasureText(gr, doc);

            float rendy = Y;
            float rendx = X;
            // Near, and any other value, leaves the block at the left edge. Example: with Width
            // 100 and a measured width of 40, Center starts at X + 30 and Far at X + 60.
            switch (this.HorizontalAlignment)
            {
                case HorizontalAlignments.Center:
                    rendx = X + (Width / 2) - (textSize.Width / 2);
                    break;

                case HorizontalAlignments.Far:
                    rendx = X + Width - textSize.Width;
                    break;
            }

            // Vertical placement follows the same scheme. A block taller than the box gets a start
            // above Y for Center or Far.
            switch (this.VerticalAlignment)
            {
                case StringAlignment.Center:
                    rendy = Y + (Height / 2) - (textSize.Height / 2);
                    break;

                case StringAlignment.Far:
                    rendy = Y + Height - textSize.Height;
                    break;
            }

            this.DrawText(gr, doc, rendx, rendy);
        }

        /// <summary>
        /// Breaks text into lines on newlines and then by words, where x is the width already used
        /// on the current line by earlier runs. A break comes before a word when x plus the
        /// measured line so far plus that word exceeds pixels. The pending text, which may be
        /// empty, is then emitted so the caller moves down, and x becomes 0 so later lines get the
        /// full width. firstWord suppresses the break before the very first word. Example: x 80,
        /// pixels 100 and a 30-wide word give 110 &gt; 100, so an empty line is emitted and the
        /// word starts the next one.
        /// </summary>
        private static List<string> WrapText(IPDFRenderContext gr, string text, double x, double pixels, string fontFamily, double fontSize, double fontWeight, bool firstWord)
        {
            var lines = new List<string>();
            foreach (string par in text.Split(new string[] { "\n" }, StringSplitOptions.None))
            {
                string[] words = par.Split(new string[] { " " }, StringSplitOptions.None);
                StringBuilder sb = new StringBuilder();
                foreach (string word in words)
                {
                    var size = gr.MeasureText(sb + word, fontFamily, fontSize, fontWeight);
                    if (!firstWord && size.Width + x > pixels)
                    {
                        x = 0;
                        lines.Add(sb.ToString());
                        sb.Clear();
                    }

                    sb.Append(word + " ");
                    firstWord = false;
                }

                if (sb.Length > 0)
                {
                    lines.Add(sb.ToString());
                }
            }

            return lines;
        }

        /// <summary>
        /// Lays out the tree without drawing, based on the item's own X. Four values are shared by
        /// reference across the whole tree: the pen position, the widest edge, the tallest item on
        /// the current line, and whether any visible text has been laid out yet.
        /// </summary>
        private void MeasureText(IPDFRenderContext gr, ref float x, ref float y, ref float maxX, ref float maxHeight, RTFAlignment alignment, RTFDomElement element, ref bool firstItem)
        {
            RTFDomText rtfText = element as RTFDomText;
            if (rtfText != null && !rtfText.Format.Hidden)
            {
                // x - X tells the wrapper how much of the current line earlier runs have already
                // used.
                var lines = ReportItemRTF.WrapText(gr, rtfText.Text, x - X, Width, null, rtfText.Format.FontSize, rtfText.Format.Bold ? FontWeights.Bold : FontWeights.Normal, firstItem);
                for (var i = 0; i < lines.Count; i++)
                {
                    var line = lines[i];
                    OxySize size = gr.MeasureText(line, null, rtfText.Format.FontSize, rtfText.Format.Bold ? FontWeights.Bold : FontWeights.Normal);
                    // Centre and right alignment reposition each line within the box width from
                    // that line's own measured width. Left alignment keeps the pen where the
                    // previous run ended.
                    switch (alignment)
                    {
                        case RTFAlignment.Center:
                            x = (float)(X + ((Width / 2) - (size.Width / 2)));
                            break;

                        case RTFAlignment.Right:
                            x = (float)(X + (Width - size.Width));
                            break;
                    }

                    maxHeight = Math.Max(maxHeight, (float)size.Height);
                    x += (float)size.Width;
                    maxX = Math.Max(maxX, x);
                    // A line ends after every wrapped line but the last. The last one ends it only
                    // when the pen has passed the right edge; otherwise the next run continues
                    // beside it.
                    if (i < lines.Count - 1 || x - X > Width)
                    {
                        y += maxHeight;
                        x = X;
                        maxHeight = 0;
                    }
                }

                // Set only after a visible run, so hidden runs do not use up the first-word
                // exemption.
                firstItem = false;
            }

            // Children of a paragraph take its alignment, while children of any other element are
            // laid out left-aligned.
            RTFAlignment childAlignment = RTFAlignment.Left;
            // A paragraph or line break closes the current line before its children are laid out.
            // An empty line advances y by zero.
            if (element as RTFDomParagraph != null || element as RTFDomLineBreak != null)
            {
                y += maxHeight;
                x = X;
                maxHeight = 0;
                var par = element as RTFDomParagraph;
                if (par != null)
                {
                    childAlignment = par.Format.Align;
                }
            }

            foreach (var elm in element.Elements)
            {
                MeasureText(gr, ref x, ref y, ref maxX, ref maxHeight, childAlignment, elm, ref firstItem);
            }
        }

        /// <summary>
        /// Draws by the same rules as MeasureText, except that x is the aligned left margin for
        /// line starts and curx and cury carry the pen.
        /// </summary>
        private void DrawText(IPDFRenderContext gr, float x, float y, ref float curx, ref float cury, ref float maxHeight, RTFAlignment alignment, RTFDomElement element, ref bool firstItem)
        {
            RTFDomText rtfText = element as RTFDomText;
            if (rtfText != null && !rtfText.Format.Hidden)
            {
                var lines = ReportItemRTF.WrapText(gr, rtfText.Text, curx - x, Width, null, rtfText.Format.FontSize, rtfText.Format.Bold ? FontWeights.Bold : FontWeights.Normal, firstItem);
                for (var i = 0; i < lines.Count; i++)
                {
                    var line = lines[i];
                    OxySize size = gr.MeasureText(line, null, rtfText.Format.FontSize, rtfText.Format.Bold ? FontWeights.Bold : FontWeights.Normal);
                    switch (alignment)
                    {
                        case RTFAlignment.Center:
                            curx = (float)(x + ((Width / 2) - (size.Width / 2)));
                            break;

                        case RTFAlignment.Right:
                            curx = (float)(x + (Width - size.Width));
                            break;
                    }

                    // Text is clipped to the item rectangle, so anything pushed past the box by
                    // overflow or alignment is not shown.
                    gr.DrawClippedText(Rectangle.ToOxyRect(), new ScreenPoint(curx, cury), line, rtfText.Format.TextColor.ToOxyColor(), null, rtfText.Format.FontSize, rtfText.Format.Bold ? FontWeights.Bold : FontWeights.Normal);
                    maxHeight = Math.Max(maxHeight, (float)size.Height);
                    curx += (float)size.Width;
                    if (i < lines.Count - 1 || curx - x > Width)
                    {
                        cury += maxHeight;
                        curx = x;
                        maxHeight = 0;
                    }
                }

                firstItem = false;
            }

            RTFAlignment childAlignment = RTFAlignment.Left;
            if (element as RTFDomParagraph != null || element as RTFDomLineBreak != null)
            {
                cury += maxHeight;
                curx = x;
                maxHeight = 0;
                var par = element as RTFDomParagraph;
                if (par != null)
                {
                    childAlignment = par.Format.Align;
                }
            }

            foreach (var elm in element.Elements)
            {
                DrawText(gr, x, y, ref curx, ref cury, ref maxHeight, childAlignment, elm, ref firstItem);
            }
        }

        /// <summary>
        /// Walks the tree looking for text runs that begin with the field start marker. The link
        /// number is read by removing the start and end markers and trimming what remains. For
        /// example, a run made of the start marker, " 3 " and the end marker gives link 3. The
        /// result goes into the preceding sibling text run, and the marker run itself is not
        /// changed here.
        /// </summary>
        private void InsertFields(RTFDomElement element)
        {
            var t = element as RTFDomText;
            if (t != null && t.Text.StartsWith("#@@##@@"))
            {
                // should be previous sibling element of type RTFDomText
                var pos = element.Parent.Elements.IndexOf(element);
                // A marker with no preceding sibling, or whose preceding sibling is not a text
                // run, is ignored.
                if (pos - 1 >= 0 && pos < element.Parent.Elements.Count)
                {
                    var prev = element.Parent.Elements[pos - 1] as RTFDomText;
                    if (prev != null)
                    {
                        int link;
                        if (int.TryParse(t.Text.Replace("#@@##@@", "").Replace("@@##@!", "").Trim(), out link))
                        {
                            // The link could potentially be an empty text string.
                            // Use the last tab instead of the current string length to find the appropriate place to slice the string.
                            // Add the text of the rest of the string along with the link text instead.

                            string prefix = "";
                            if (!string.IsNullOrEmpty(prev.Text))
                            {
                                // The text before the previous run's last tab is kept as a prefix.
                                // With no tab, or a tab at the very start, the whole previous text
                                // is replaced. Example: a previous run of "Total:" followed by a
                                // tab and "12" becomes "Total:" followed by the link value.
                                int tabPosition = prev.Text.LastIndexOf('\t');
                                if (tabPosition > 0)
                                {
                                    prefix = prev.Text.SafeSubstring(0, tabPosition);
                                }
                            }

                            prev.Text = prefix + Parent.ParentReport.Links[link].GetValue(Parent, false);
                        }
                        else
                        {
                            // A marker whose number does not parse blanks the preceding run.
                            prev.Text = "";
                        }
                    }
                }
            }

            foreach (var elm in element.Elements)
            {
                InsertFields(elm);
            }
        }

        /// <summary>
        /// Collects, without duplicates, the link numbers of the markers InsertFields would act on.
        /// It uses the same marker test, the same preceding-text-run requirement and the same
        /// number parsing.
        /// </summary>
        private void GetLinks(RtfDomParser.RTFDomElement element, List<int> links)
        {
            RTFDomText t = element as RTFDomText;
            if (t != null && t.Text.StartsWith("#@@##@@"))
            {
                // should be previous sibling element of type RTFDomText
                var pos = element.Parent.Elements.IndexOf(element);
                int link;
                if (pos - 1 >= 0 && pos < element.Parent.Elements.Count && element.Parent.Elements[pos - 1] as RTFDomText != null && int.TryParse(t.Text.Replace("#@@##@@", "").Replace("@@##@!", "").Trim(), out link) && !links.Contains(link))
                {
                    links.Add(link);
                }
            }

            foreach (var elm in element.Elements)
            {
                GetLinks(elm, links);
            }
        }

        /// <summary>
        /// Find whether this report item uses a given link
        /// </summary>
        /// <param name="link">the link to search for</param>
        /// <returns>uses link state</returns>
        public override bool UsesLink(int link)
        {
            // Parses Text again on every call. When the base item does not use the link, the item
            // still counts as using it if any of its field links does.
            var baseUsesLink = base.UsesLink(link);
            if (!baseUsesLink)
            {
                // Detect it in the text
                var doc = new RTFDomDocument();
                if (!string.IsNullOrEmpty(this.Text))
                {
                    doc.LoadRTFText(this.Text);
                }

                var links = new List<int>();
                this.GetLinks(doc, links);

                foreach (var l in links)
                {
                    if (this.Parent.ParentReport.Links[l].UsesLink(this.Parent, link))
                    {
                        return true;
                    }
                }
            }

            // This point is reached with true only from the base check. When a field link matched,
            // the method has already returned.
            return baseUsesLink;
        }

        /// <summary>
        /// Find whether this report item uses a given field name contained within a link
        /// </summary>
        /// <param name="fieldName">the field to search for</param>
        /// <returns>uses field name state</returns>
        public override bool UsesFieldName(string fieldName)
        {
            // Runs the same search as UsesLink, but asks each field link about the field name
            // instead.
            var baseUsesFieldName = base.UsesFieldName(fieldName);
            if (!baseUsesFieldName)
            {
                // Detect it in the text
                var doc = new RTFDomDocument();
                if (!string.IsNullOrEmpty(this.Text))
                {
                    doc.LoadRTFText(this.Text);
                }

                var links = new List<int>();
                this.GetLinks(doc, links);

                foreach (var l in links)
                {
                    if (this.Parent.ParentReport.Links[l].UsesFieldName(this.Parent, fieldName))
                    {
                        return true;
                    }
                }
            }

            return baseUsesFieldName;
        }
    }
}
