/*
 * Report images held as raw bytes. The base type draws nothing and reports a zero size. The bitmap
 * subclass decodes the bytes into an OxyPlot image the first time it is drawn or measured, then
 * keeps it. The PDF subclass passes the bytes straight to the render context's PDF drawing and
 * measuring calls on every use.
 */
using System;
using System.Drawing;

namespace TalriZa.Model
{
    [Serializable()]
    public class TalriZaImage : IDisposable
    {
        public TalriZaImage(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; set; }

        public virtual void Draw(OxyPlot.IPDFRenderContext gr, RectangleF rect)
        {
        }

        public virtual SizeF GetSize(OxyPlot.IPDFRenderContext gr)
        {
            return new SizeF(0, 0);
        }

        public virtual void Dispose()
        {
        }
    }

    [Serializable()]
    public class TalriZaBitmapImage : TalriZaImage
    {
        /// <summary>
        /// Kept out of serialisation, so after loading it is null and UpdateCache builds it again
        /// from Data when first needed.
        /// </summary>
        [NonSerialized()]
        private OxyPlot.OxyImageRaw _cache;

        public TalriZaBitmapImage(byte[] data) : base(data)
        {
        }

        private void UpdateCache()
        {
            // Decoding happens only once per instance; later calls reuse the same image.
            if (_cache == null)
            {
                _cache = new OxyPlot.OxyImageRaw(this.Data);
            }
        }

        public override void Draw(OxyPlot.IPDFRenderContext gr, RectangleF rect)
        {
            base.Draw(gr, rect);

            UpdateCache();

            gr.DrawImage(_cache, rect.X, rect.Y, rect.Width, rect.Height, 1, false);
        }

        public override SizeF GetSize(OxyPlot.IPDFRenderContext gr)
        {
            UpdateCache();
            return new SizeF(_cache.Width, _cache.Height);
        }
    }

    [Serializable()]
    public class TalriZaPDFImage : TalriZaImage
    {
        public TalriZaPDFImage(byte[] data) : base(data)
        {
        }

        public override void Draw(OxyPlot.IPDFRenderContext gr, RectangleF rect)
        {
            base.Draw(gr, rect);

            gr.DrawPdf(this.Data, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public override SizeF GetSize(OxyPlot.IPDFRenderContext gr)
        {
            // The size comes from the render context each time and is not cached.
            var size = gr.MeasurePdf(this.Data);
            return new SizeF((float)size.Width, (float)size.Height);
        }
    }
}
