/*
 * Draws a report link's name and/or value inside a box, taking both strings from the link that the
 * report holds under Link, evaluated against the parent page. The font is either FontSize or the
 * largest size up to 128 that fits the box. DeleteBatch, GetEndRow, UsesLink and UsesFieldName
 * pass the parent page to the same link and return its answer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OxyPlot;

namespace TalriZa.Model
{
    public class ReportItemLink : ReportItemBox
    {
        public ReportItemLink()
        {
        }

        public ReportItemLink(ReportPage parent)
            : base(parent)
        {
        }

        public XmlColor FontColor { get; set; }

        public string FontName { get; set; }

        public float FontSize { get; set; }

        public int HeaderType { get; set; }

        public int Link { get; set; }

        public bool ShowHeader { get; set; }

        public bool ShowLimit { get; set; }

        public bool ShowUnits { get; set; }

        public bool ShowValue { get; set; }

        public override bool DeleteBatch(int batchIndex)
        {
            // Returns false when the link uses the given batch on this page, and true otherwise.
            if (Parent.ParentReport.GetLink(Link).UsesBatch(Parent, batchIndex))
            {
                return false;
            }
            return true;
        }

        public override void Draw(OxyPlot.IPDFRenderContext gr)
        {
            base.Draw(gr);
            if (Parent.ParentReport.Links.ContainsKey(Link))
            {
                RectangleF dr = ReportItemBase.GetNormalizedRectangle(Rectangle);
                if (ShowHeader)
                {
                    // With a header, the box is inset by 2 on each side horizontally and 0.5
                    // vertically.
                    dr.Inflate(-2, -0.5f);
                }

                if (dr.Width > 0 && dr.Height > 0)
                {
                    string header = Parent.ParentReport.GetLink(Link).GetName(Parent);
                    if (ShowValue)
                    {
                        // The header gets ": " so a shown value reads as "name: value".
                        header += ": ";
                    }
                    string value = Parent.ParentReport.GetLink(Link).GetValue(Parent, ShowUnits, ShowLimit);

                    float fs;
                    // A positive FontSize is used as given; zero or negative switches to auto-fit.
                    if (FontSize > 0)
                    {
                        fs = FontSize;
                    }
                    else
                    {
                        // Grows the size until the text would overflow and stops there. The last
                        // size that fitted is kept, and 128 is used if nothing overflows. Six "M"
                        // characters set a minimum width, so short texts do not grow too large.
                        for (fs = 1; fs < 128; fs++)
                        {
                            OxyPlot.OxySize vs = gr.MeasureText(value, null, fs, 400);
                            OxyPlot.OxySize ms = gr.MeasureText("MMMMMM", null, fs, 400);
                            OxyPlot.OxySize hs = gr.MeasureText(header, null, fs, 400);
                            OxyPlot.OxySize ss = gr.MeasureText(" ", null, fs, 400);

                            double hw = Math.Max(ms.Width, hs.Width);
                            double vw = Math.Max(ms.Width, vs.Width);
                            double fh = Math.Max(Math.Max(vs.Height, ms.Height), hs.Height);

                            // Height must fit in every case. Without a header, only the value (at
                            // least six "M" wide) must fit the width. With a header, header plus
                            // value plus two spaces must fit.
                            if ((!ShowHeader && vw > dr.Width) ||
                                (fh > dr.Height) ||
                                (ShowHeader && (hw + vw + ss.Width * 2) > dr.Width))
                            {
                                // Steps back to the last size that fitted, never below 1.
                                fs = Math.Max(1, fs - 1);
                                break;
                            }
                        }
                    }

                    OxyPlot.OxySize hsz = gr.MeasureText(header, null, fs, 400);
                    OxyPlot.OxySize vsz = gr.MeasureText(value, null, fs, 400);

                    if (ShowHeader)
                    {
                        // When the value is also shown, the header is left-aligned and the value
                        // is right-aligned. A header on its own is centred.
                        double hx = dr.X;
                        double hy = dr.Y + (dr.Height / 2d - hsz.Height / 2d);

                        if (!ShowValue)
                        {
                            hx = dr.X + (dr.Width / 2d - hsz.Width / 2d);
                        }

                        gr.DrawClippedText(dr.ToOxyRect(), new OxyPlot.ScreenPoint(hx, hy), header, FontColor.OxyColor, null, fs, 400, 0, OxyPlot.HorizontalAlignment.Left, OxyPlot.VerticalAlignment.Top, null);
                        if (ShowValue)
                        {
                            double vx = dr.Right - vsz.Width;
                            double vy = dr.Y + (dr.Height / 2d - vsz.Height / 2d);
                            gr.DrawClippedText(dr.ToOxyRect(), new OxyPlot.ScreenPoint(vx, vy), value, FontColor.OxyColor, null, fs, 400, 0, OxyPlot.HorizontalAlignment.Left, OxyPlot.VerticalAlignment.Top, null);
                        }
                    }
                    else if (ShowValue)
                    {
                        // A value without a header is centred both ways.
                        double vx = dr.X + (dr.Width / 2d - vsz.Width / 2d);
                        double vy = dr.Y + (dr.Height / 2d - vsz.Height / 2d);
                        gr.DrawClippedText(dr.ToOxyRect(), new OxyPlot.ScreenPoint(vx, vy), value, FontColor.OxyColor, null, fs, 400, 0, OxyPlot.HorizontalAlignment.Left, OxyPlot.VerticalAlignment.Top, null);
                    }
                }
            }
        }

        public override void GetEndRow(Dictionary<int, int> maxRow)
        {
            base.GetEndRow(maxRow);
            Parent.ParentReport.GetLink(Link).GetMaxRow(Parent, maxRow);
        }

        public override bool UsesLink(int link)
        {
            return Parent.ParentReport.GetLink(Link).UsesLink(Parent, link);
        }

        public override bool UsesFieldName(string fieldName)
        {
            return Parent.ParentReport.GetLink(Link).UsesFieldName(Parent, fieldName);
        }
    }
}
