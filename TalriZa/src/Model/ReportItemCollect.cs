/*
 * Draws a collect's image scaled to fit this item's rectangle, and lays one rounded tile per
 * reading over it at positions taken from the collect's reading items. Each tile is split into one
 * coloured band per reading column, with a row-range title and the column names drawn above.
 * Collect resolves to a report-level collect by index. For the batch type, its first read builds a
 * collect from the batch's collect state, registers it with the report and stores the new index.
 * GetEndRow merges the last row this item covers into a per-batch maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace TalriZa.Model
{
    public class ReportItemCollect : ReportItemBase
    {
        /// <summary>
        /// Reference size for reading-item coordinates: scale = max(w, h) / 200, so an image drawn
        /// at 400x300 gives scale 2 and every item position and size is doubled.
        /// </summary>
        private const float ImageItemSize = 200f;

        public ReportItemCollect()
        {
        }

        public ReportItemCollect(ReportPage parent)
            : base(parent)
        {
        }

        public Batch Batch
        {
            get
            {
                // A BatchIndex of -1 means no batch is bound, and the property yields null.
                if (BatchIndex != -1)
                {
                    return Parent.ParentReport.Batches[BatchIndex].Batch;
                }
                return null;
            }
        }
        public int BatchIndex { get; set; }

        public int CollectIndex { get; set; }

        public ReportCollectTypes CollectType { get; set; }

        public bool ShowHeader { get; set; }

        public override bool ForcePageRepeat
        {
            get { return true; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public CustomCollect Collect
        {
            get
            {
                switch (CollectType)
                {
                    case ReportCollectTypes.Report:
                        // For the report type, -1 means no collect is chosen and the getter
                        // returns null.
                        if (CollectIndex != -1)
                        {
                            return Parent.ParentReport.Collects[CollectIndex];
                        }
                        break;
                    case ReportCollectTypes.Batch:
                        // The getter has a side effect for the batch type: it sets CollectIndex on
                        // first read. Later reads, and UsesCollect, then see the registered index
                        // instead of -1.
                        if (CollectIndex == -1)
                        {
                            CustomCollect c = new CustomCollect();
                            c.LoadState(Batch.CollectState);
                            CollectIndex = Parent.ParentReport.AddCollect(c);
                        }
                        return Parent.ParentReport.Collects[CollectIndex];
                }
                return null;
            }
        }

        public override bool DeleteBatch(int batchIndex)
        {
            // Returns false only when this item is bound to the batch being deleted.
            if (BatchIndex == batchIndex)
            {
                return false;
            }
            return true;
        }

        public override void Draw(OxyPlot.IPDFRenderContext gr)
        {
            base.Draw(gr);
            RectangleF dr = ReportItemBase.GetNormalizedRectangle(Rectangle);
            CustomCollect c = Collect;
            Batch b = Batch;
            // Needs a collect, an image array and a batch, and a rectangle more than 1 wide and 25
            // high. The image area is the rectangle's height minus 20.
            if (c != null && c.Image != null && b != null && dr.Width > 1f && dr.Height > 25f)
            {
                float sw = dr.Width;
                float sh = dr.Height - 20f;

                double w, h;
                OxyPlot.OxyImageRaw ir = null;
                if (c.Image.Length != 0)
                {
                    // The first byte of Image is dropped and the remaining bytes are handed to
                    // OxyImageRaw.
                    byte[] buff = new byte[c.Image.Length - 1];
                    Array.Copy(c.Image, 1, buff, 0, c.Image.Length - 1);
                    ir = new OxyPlot.OxyImageRaw(buff);

                    double rx = (double)sw / ir.Width;
                    double ry = (double)sh / ir.Height;
                    // The smaller ratio keeps the aspect ratio. A 300x180 area and a 600x200 image
                    // give rx 0.5 and ry 0.9, so the image is drawn at 300x100.
                    double rs = rx < ry ? rx : ry;
                    w = ir.Width * rs;
                    h = ir.Height * rs;
                }
                else
                {
                    // With an empty image array, no image is drawn, but the tiles are still placed
                    // on a square the size of the shorter side.
                    w = Math.Min(sw, sh);
                    h = Math.Min(sw, sh);
                }

                float x = (float)(dr.X + dr.Width / 2d - w / 2d);
                float y = (float)(dr.Y + dr.Height / 2d - h / 2d);

                if (ir != null)
                {
                    gr.DrawImage(ir, x, y, w, h, 1d, false);
                }

                float scale = (float)Math.Max(w / ImageItemSize, h / ImageItemSize);
                // First row of this batch on the page; tile n is labelled with the 1-based row sr
                // + n + 1.
                int sr = Parent.GetBatchStartRow(BatchIndex);
                for (int n = 0; n < c.ReadingCount; n++)
                {
                    // Reading numbers without a matching reading item get no tile.
                    CollectItemBase ci = c.Items.Where(z => z is CollectItemReading).FirstOrDefault(z => (z as CollectItemReading).Reading == n);
                    if (ci != null)
                    {
                        float xc = ci.X;
                        float yc = ci.Y;
                        float wc = ci.Width;
                        float hc = ci.Height;
                        OxyPlot.OxyColor oc = OxyPlot.OxyColors.Blue;
                        string s = string.Format("{0}", sr + n + 1);

                        // Tiles are square, using the shorter side of the item scaled by scale.
                        float d = Math.Min(wc, hc);
                        float w1 = (float)(d * scale);
                        float h1 = (float)(d * scale);
                        float x1 = (float)(x + xc * scale);
                        float y1 = (float)(y + yc * scale);
                        OxyPlot.OxyRect r1 = new OxyPlot.OxyRect(x1, y1, w1, h1);
                        gr.SetRoundedClip(r1, 1.5f * scale, 1.5f * scale);
                        gr.DrawRectangle(r1, OxyPlot.OxyColors.White, OxyPlot.OxyColors.White, 0.5);
                        // The white rectangle under the first clip shows as a 0.25 * scale border
                        // around the inset area r2 that is clipped next.
                        OxyPlot.OxyRect r2 = r1.Inflate(-0.25 * scale, -0.25 * scale);
                        gr.ResetClip();
                        gr.SetRoundedClip(r2, 1.5f * scale, 1.5f * scale);
                        // The inner height is split evenly, one band per reading column.
                        double th = r2.Height / c.ReadingColumns.Length;
                        // Rows past the batch's included count show one blue band with the row
                        // number instead of values.
                        if (sr + n < Batch.IncludedCount)
                        {
                            for (int i = 0; i < c.ReadingColumns.Length; i++)
                            {
                                OxyPlot.OxyRect r3 = new OxyPlot.OxyRect(r2.Left, r2.Top + th * i, r2.Width, th);
                                IBatchReading rd = Batch.GetIncludedReading(sr + n);
                                // A band is red when its value is below or above specification,
                                // and green for every other status.
                                LimitStatus l = Batch.OutsideLimitForHighlight(c.ReadingColumns[i], rd[c.ReadingColumns[i]]);
                                switch (l)
                                {
                                    case LimitStatus.BelowSpecification:
                                    case LimitStatus.AboveSpecification:
                                        oc = OxyPlot.OxyColors.Red;
                                        break;
                                    default:
                                        oc = OxyPlot.OxyColors.Green;
                                        break;
                                }
                                s = rd.ToDisplayString(c.ReadingColumns[i]);
                                gr.DrawRectangle(r3, oc, oc, 0.5);
                                // Steps down from 12 until "MMMM" is narrower than the tile. This
                                // can reach 0 on very small tiles.
                                float fs = 12;
                                for (; fs > 0; fs--)
                                {
                                    if (gr.MeasureText("MMMM", null, fs, 400).Width < w1)
                                    {
                                        break;
                                    }
                                }
                                var sz = gr.MeasureText(s, null, fs, 400);
                                gr.DrawText(new OxyPlot.ScreenPoint(x1 + w1 / 2d - sz.Width / 2d, r3.Top + r3.Height / 2d - sz.Height / 2d), s, OxyPlot.OxyColors.White, null, fs, 400);
                            }
                        }
                        else
                        {
                            gr.DrawRectangle(r2, oc, oc, 0.5);
                            float fs = 12;
                            for (; fs > 0; fs--)
                            {
                                if (gr.MeasureText("MMMM", null, fs, 400).Width < w1)
                                {
                                    break;
                                }
                            }
                            var sz = gr.MeasureText(s, null, fs, 400);
                            gr.DrawText(new OxyPlot.ScreenPoint(x1 + w1 / 2d - sz.Width / 2d, r2.Top + r2.Height / 2d - sz.Height / 2d), s, OxyPlot.OxyColors.White, null, fs, 400);
                        }
                        gr.ResetClip();
                    }
                }

                // Row range title: sr 10 and ReadingCount 5 give "11 - 15".
                string ss = string.Format("{0} - {1}", sr + 1, sr + c.ReadingCount);
                var sz1 = gr.MeasureText(ss, null, 12, 400);
                gr.DrawText(new OxyPlot.ScreenPoint((dr.X + dr.Width / 2d - sz1.Width / 2d), dr.Top), ss, OxyPlot.OxyColors.Black, null, 12, 400);
                string cs = "";
                for (int i = 0; i < c.ReadingColumns.Length; i++)
                {
                    if (!string.IsNullOrEmpty(cs))
                    {
                        cs += ", ";
                    }
                    // Column names joined with ", " are drawn in grey one title-line height below
                    // the range.
                    cs += Batch.GetColumn(c.ReadingColumns[i]).Name;
                }
                var sz2 = gr.MeasureText(cs, null, 12, 400);
                gr.DrawText(new OxyPlot.ScreenPoint((dr.X + dr.Width / 2d - sz2.Width / 2d), dr.Top + sz1.Height), cs, OxyPlot.OxyColors.Gray, null, 12, 400);
            }
        }

        public override void GetEndRow(Dictionary<int, int> maxRow)
        {
            base.GetEndRow(maxRow);
            CustomCollect c = Collect;
            if (c != null)
            {
                int st = Parent.GetBatchStartRow(BatchIndex);
                int mr;
                if (!maxRow.TryGetValue(BatchIndex, out mr))
                {
                    // The last row is st + ReadingCount - 1. For example, st 10 and 5 readings
                    // give 14, and an existing entry keeps the larger value.
                    maxRow.Add(BatchIndex, st + c.ReadingCount - 1);
                    return;
                }
                maxRow[BatchIndex] = Math.Max(mr, st + c.ReadingCount - 1);
            }
        }

        public override bool UsesCollect(int index)
        {
            return index == CollectIndex;
        }
    }
}
