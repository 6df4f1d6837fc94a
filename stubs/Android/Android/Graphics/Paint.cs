// Stand-in for Android.Graphics.Paint: colour, stroke and text settings, with the text metrics of the
// system's sans-serif font (through SkiaSharp).
using System;
using SkiaSharp;

namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            SKPaint.IsAntialias = (flags & PaintFlags.AntiAlias) != 0;
        }

        internal SKPaint SKPaint { get; } = new SKPaint { TextSize = 12 };

        public Color Color
        {
            get => new Color((int)(uint)SKPaint.Color);
            set => SKPaint.Color = value.ToSKColor();
        }

        public float StrokeWidth
        {
            get => SKPaint.StrokeWidth;
            set => SKPaint.StrokeWidth = value;
        }

        public Align TextAlign
        {
            get => SKPaint.TextAlign == SKTextAlign.Center ? Align.Center : SKPaint.TextAlign == SKTextAlign.Right ? Align.Right : Align.Left;
            set => SKPaint.TextAlign = value.Value;
        }

        public float TextSize
        {
            get => SKPaint.TextSize;
            set => SKPaint.TextSize = value;
        }

        public FontMetrics GetFontMetrics()
        {
            var metrics = SKPaint.FontMetrics;
            return new FontMetrics { Ascent = metrics.Ascent, Descent = metrics.Descent };
        }

        /// <summary>
        /// The bounds of the ink of text[start..end) drawn at the origin (the top is negative).
        /// </summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            var rect = new SKRect();
            // A start or end out of range throws .NET's ArgumentOutOfRangeException here, where
            // Android throws IndexOutOfBoundsException.
            SKPaint.MeasureText(text.Substring(start, end - start), ref rect);
            bounds.Left = (int)Math.Floor(rect.Left);
            bounds.Top = (int)Math.Floor(rect.Top);
            bounds.Right = (int)Math.Ceiling(rect.Right);
            bounds.Bottom = (int)Math.Ceiling(rect.Bottom);
        }

        public float MeasureText(string text) => SKPaint.MeasureText(text);

        public void SetStyle(Style style)
        {
            SKPaint.Style = style.Value;
        }

        public sealed class Style : Java.Lang.Object
        {
            private Style(SKPaintStyle value)
            {
                Value = value;
            }

            internal SKPaintStyle Value { get; }

            public static readonly Style Fill = new Style(SKPaintStyle.Fill);

            public static readonly Style Stroke = new Style(SKPaintStyle.Stroke);
        }

        /// <summary>
        /// Left and Right are internal here, unlike Android, where all three alignments are public.
        /// </summary>
        public sealed class Align : Java.Lang.Object
        {
            private Align(SKTextAlign value)
            {
                Value = value;
            }

            internal SKTextAlign Value { get; }

            public static readonly Align Center = new Align(SKTextAlign.Center);

            internal static readonly Align Left = new Align(SKTextAlign.Left);

            internal static readonly Align Right = new Align(SKTextAlign.Right);
        }

        /// <summary>
        /// Only Ascent and Descent exist here; Android's FontMetrics also carries Top, Bottom and
        /// Leading.
        /// </summary>
        public class FontMetrics : Java.Lang.Object
        {
            public float Ascent;
            public float Descent;
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
    }
}
