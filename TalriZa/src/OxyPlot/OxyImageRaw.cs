using SkiaSharp;

namespace OxyPlot
{
    /// <summary>
    /// An encoded picture (JPEG, PNG, ...) kept as its bytes, with its size in pixels read from the
    /// picture's own header.
    /// </summary>
    public class OxyImageRaw
    {
        private readonly byte[] _data;

        public OxyImageRaw(byte[] data)
        {
            _data = data;
            using (var codec = SKCodec.Create(new SKMemoryStream(data)))
            {
                Width = codec?.Info.Width ?? 0;
                Height = codec?.Info.Height ?? 0;
            }
        }

        public int Width { get; }

        public int Height { get; }

        public byte[] GetData()
        {
            return _data;
        }
    }
}
