/*
 * Holds one table cell's content and styling: its text, horizontal and vertical alignment, row and
 * column span, borders, fill and text colours, font, vertical orientation, wrapping and an
 * optional custom draw callback. The two constructors set the same defaults: spans of 1, all four
 * borders, near alignment, a black text colour, an all-zero fill colour with DrawFill off, and a
 * new FontInfo.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;

namespace TalriZa.Model
{
    public class CellDetails
    {
        /// <summary>
        /// Data-only constructor: Text starts as an empty string rather than null, and every other
        /// setting takes its default.
        /// </summary>
        public CellDetails(object data)
        {
            Text = "";
            RowSpan = 1;
            ColumnSpan = 1;
            Alignment = StringAlignment.Near;
            LineAlignment = StringAlignment.Near;
            Data = data;
            Borders = Borders.Left | Borders.Right | Borders.Top | Borders.Bottom;
            DrawFill = false;
            FillColor = XmlColor.FromArgb(0, 0, 0, 0);
            TextColor = XmlColor.FromRgb(0, 0, 0);
            Vertical = false;
            CustomCellDraw = null;
            NoWrap = false;
            Font = new FontInfo();
        }
        public CellDetails(string text,
                           StringAlignment alignment = StringAlignment.Near,
                           StringAlignment lineAlignment = StringAlignment.Near,
                           int rowSpan = 1,
                           int columnSpan = 1,
                           object data = null,
                           Borders borders = Borders.Left | Borders.Right | Borders.Top | Borders.Bottom,
                           bool drawfill = false,
                           XmlColor? fillColor = null,
                           XmlColor? textColor = null,
                           bool vertical = false,
                           FontInfo font = null)
        {
            Text = text;
            RowSpan = rowSpan;
            ColumnSpan = columnSpan;
            Alignment = alignment;
            LineAlignment = lineAlignment;
            Data = data;
            Borders = borders;
            DrawFill = drawfill;
            // Colours and the font can't be compile-time parameter defaults, so null stands for
            // "use the default", giving the same values as the data-only constructor.
            FillColor = fillColor ?? XmlColor.FromArgb(0, 0, 0, 0);
            TextColor = textColor ?? XmlColor.FromRgb(0, 0, 0);
            Vertical = vertical;
            // Neither constructor takes a draw callback or NoWrap, so callers set these through
            // the properties after construction.
            CustomCellDraw = null;
            NoWrap = false;
            Font = font ?? new FontInfo();
        }

        public StringAlignment Alignment { get; set; }
        public Borders Borders { get; set; }
        public int ColumnSpan { get; set; }
        /// <summary>
        /// XmlSerializer cannot serialize delegates, so the callback is skipped and is lost after a
        /// serialize and deserialize round trip.
        /// </summary>
        [XmlIgnore]
        public Func<RectangleF, CellLocation, bool> CustomCellDraw { get; set; }
        public object Data { get; set; } // data item this cell was passed
        public bool DrawFill { get; set; }
        public XmlColor FillColor { get; set; }
        public FontInfo Font { get; set; }
        public StringAlignment LineAlignment { get; set; }
        public bool NoWrap { get; set; }
        public int RowSpan { get; set; }
        public string Text { get; set; }
        public XmlColor TextColor { get; set; }
        public bool Vertical { get; set; }
    }
}
