/*
 * Lays out and paints a grid of cells onto a PDF render context. Rows and columns default to one
 * unit each unless RowHeights or ColumnWidths hold an entry, which is either a fixed size or, when
 * auto-sized, a fraction of the space left after fixed entries. Only locations stored in Cells are
 * drawn or hit-tested; a stored cell may span several rows and columns, and the locations it
 * covers are skipped. The owner sets X, Y, Width and Height before Draw or GetCell, since every
 * rectangle is recomputed from them on each call.
 */
using System.Collections.Generic;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Xml.Serialization;
using System.Linq;
using OxyPlot;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TalriZa.Model
{
	public class TablePainter
	{
		#region Constants
		/// <summary>
		/// Size given to any column or row that has no entry in ColumnWidths or RowHeights, in the
		/// same units as Width and Height.
		/// </summary>
		private const int DefaultColumnWidth = 1;
		private const int DefaultRowHeight = 1;
		#endregion

		#region Public properties

		#region Drawing
		public float Height { get; set; }
		/// <summary>
		/// Passed to RectangleF.Inflate in DrawCell, which grows the cell on each side by these
		/// amounts; it only affects the size check and the rectangle handed to CustomCellDraw, not
		/// where text is placed.
		/// </summary>
		public SizeF Margin { get; set; }
		public float Width { get; set; }
		public float X { get; set; }
		public float Y { get; set; }
		#endregion
		#endregion

		#region Public
		public TablePainter()
		{
		}
		#endregion

		#region Model
		/// <summary>
		/// Only locations stored here are painted; GetCellDetails can supply defaults for other
		/// locations, but IsCellOrigin rejects them.
		/// </summary>
		public SerializableDictionary<CellLocation, CellDetails> Cells { get; set; } = new SerializableDictionary<CellLocation, CellDetails>();

		public int Columns { get; set; } = 1;

		public SerializableDictionary<int, Column> ColumnWidths { get; set; } = new SerializableDictionary<int, Column>();

		public SerializableDictionary<int, Row> RowHeights { get; set; } = new SerializableDictionary<int, Row>();

		public int Rows { get; set; } = 1;
		#endregion

		#region Drawing
		/// <summary>
		/// Paints in two passes, all fills first and then text and borders, so no cell's fill can
		/// paint over a border or text that an earlier cell drew on a shared edge.
		/// </summary>
		public void Draw(IPDFRenderContext gr)
		{
			for (int row = 0; row < Rows; row++)
			{
				for (int column = 0; column < Columns; column++)
				{
					CellLocation cellLocation = new CellLocation(row, column);
					CellDetails cellDetails = GetCellDetails(cellLocation);
					RectangleF cellRectangle = GetCellRectangle(cellLocation, cellDetails);

					if (IsCellOrigin(new CellLocation(row, column)))
					{
						// Draw background
						if (cellDetails.DrawFill)
						{
							gr.FillRectangle(cellRectangle.ToOxyRect(), cellDetails.FillColor.OxyColor);
						}
					}
				}
			}

			for (int row = 0; row < Rows; row++)
			{
				for (int column = 0; column < Columns; column++)
				{
					CellLocation cellLocation = new CellLocation(row, column);
					CellDetails cellDetails = GetCellDetails(cellLocation);
					RectangleF cellRectangle = GetCellRectangle(cellLocation, cellDetails);

					if (IsCellOrigin(new CellLocation(row, column)))
					{
						DrawCell(gr, cellLocation, cellDetails, cellRectangle);
						DrawCellOutline(gr, cellLocation, cellDetails, cellRectangle);
					}
				}
			}
		}

		public CellLocation GetCell(PointF point)
		{
			for (int row = 0; row < Rows; row++)
			{
				for (int column = 0; column < Columns; column++)
				{
					CellLocation cellLocation = new CellLocation(row, column);
					CellDetails cellDetails = GetCellDetails(cellLocation);
					RectangleF cellRectangle = GetCellRectangle(cellLocation, cellDetails);

					// Only origin cells are tested, and a spanning cell's rectangle covers its
					// whole span, so a point inside any covered location returns that span's
					// origin.
					if (IsCellOrigin(new CellLocation(row, column)) && cellRectangle.Contains(point))
					{
						return cellLocation;
					}
				}
			}

			// (-1, -1) signals that the point lies in no stored cell.
			return new CellLocation(-1, -1);
		}

		protected virtual void DrawCell(IPDFRenderContext gr, CellLocation cellLocation, CellDetails cellDetails, RectangleF cellRectangle)
		{
			RectangleF rect = cellRectangle;
			rect.Inflate(this.Margin);

			// Nothing is drawn when the inflated rectangle has no positive width or height, for
			// example when a negative margin exceeds half the cell's size.
			if (rect.Width > 0 && rect.Height > 0)
			{
				if (cellDetails.Vertical)
				{
					// Weight is 700 only when the style equals Bold exactly, so Bold combined with
					// Italic is measured and drawn at 400.
					var fsize = gr.MeasureText(cellDetails.Text, cellDetails.Font.FontName, cellDetails.Font.FontSize, cellDetails.Font.FontStyle == FontStyle.Bold ? 700 : 400);
					var xvert = (float)(cellRectangle.X + (cellRectangle.Width / 2 - fsize.Height / 2));
					// With the -90 rotation the text runs upward from its anchor, so the anchor
					// sits half the text length below the middle; a cell at Y 0 that is 20 high
					// with text 10 long gives 15, and the text spans from 15 up to 5. The measured
					// height centres it across the width.
					var yvert = cellRectangle.Y + (cellRectangle.Height / 2 + fsize.Width / 2);

					gr.DrawClippedText(cellRectangle.ToOxyRect(), new ScreenPoint(xvert, yvert),
						cellDetails.Text,
						cellDetails.TextColor.OxyColor,
						cellDetails.Font.FontName,
						cellDetails.Font.FontSize,
						cellDetails.Font.FontStyle == FontStyle.Bold ? 700 : 400,
						-90,
						(cellDetails.Font.FontStyle & FontStyle.Strikeout) != 0);
				}
				else
				{
					double x = cellRectangle.X;
					double y = cellRectangle.Y;

					var fsize = gr.MeasureText(cellDetails.Text, cellDetails.Font.FontName, cellDetails.Font.FontSize, cellDetails.Font.FontStyle == FontStyle.Bold ? 700 : 400);

					switch (cellDetails.Alignment)
					{
						case StringAlignment.Near:
							// Near and Far keep half a unit between the text and the cell edge.
							x = cellRectangle.X + 0.5;
							break;
						case StringAlignment.Far:
							x = (float)(cellRectangle.Right - fsize.Width) - 0.5;
							break;
						case StringAlignment.Center:
							x = (float)(cellRectangle.X + (cellRectangle.Width / 2 - fsize.Width / 2));
							break;
					}
					switch (cellDetails.LineAlignment)
					{
						case StringAlignment.Near:
							y = cellRectangle.Y;
							break;
						case StringAlignment.Far:
							y = cellRectangle.Bottom - fsize.Height;
							break;
						case StringAlignment.Center:
							y = cellRectangle.Y + (cellRectangle.Height / 2 - fsize.Height / 2);
							break;
					}

					gr.DrawClippedText(cellRectangle.ToOxyRect(), new ScreenPoint(x, y),
						cellDetails.Text,
						cellDetails.TextColor.OxyColor,
						cellDetails.Font.FontName,
						cellDetails.Font.FontSize,
						cellDetails.Font.FontStyle == FontStyle.Bold ? 700 : 400,
						0,
						(cellDetails.Font.FontStyle & FontStyle.Strikeout) != 0);
				}
				// The callback gets the inflated rectangle rather than the cell rectangle and runs
				// after the text, so it can draw over it.
				if (cellDetails.CustomCellDraw != null) cellDetails.CustomCellDraw(rect, cellLocation);
			}
		}

		protected virtual void DrawCellOutline(IPDFRenderContext gr, CellLocation cellLocation, CellDetails cellDetails, RectangleF cellRectangle)
		{
			// Borders are always a light grey 0.1 line; each line is lengthened by half the pen
			// thickness at both ends so adjacent edges meet at the corners.
			OxyPen borderPen = new OxyPen(OxyColor.FromRgb(200, 200, 200), 0.1);

			// Each edge is drawn only when its flag is set, so two neighbours that both set a
			// shared edge draw it twice on the same line.
			if ((cellDetails.Borders & Borders.Left) == Borders.Left) gr.DrawLine(cellRectangle.X, cellRectangle.Y - borderPen.Thickness / 2, cellRectangle.X, cellRectangle.Bottom + borderPen.Thickness / 2, borderPen);
			if ((cellDetails.Borders & Borders.Right) == Borders.Right) gr.DrawLine(cellRectangle.Right, cellRectangle.Y - borderPen.Thickness / 2, cellRectangle.Right, cellRectangle.Bottom + borderPen.Thickness / 2, borderPen);
			if ((cellDetails.Borders & Borders.Top) == Borders.Top) gr.DrawLine(cellRectangle.X - borderPen.Thickness / 2, cellRectangle.Y, cellRectangle.Right + borderPen.Thickness / 2, cellRectangle.Y, borderPen);
			if ((cellDetails.Borders & Borders.Bottom) == Borders.Bottom) gr.DrawLine(cellRectangle.X - borderPen.Thickness / 2, cellRectangle.Bottom, cellRectangle.Right + borderPen.Thickness / 2, cellRectangle.Bottom, borderPen);
		}

		/// <summary>
		/// Returns Height minus the fixed entries in RowHeights; rows without an entry take
		/// DefaultRowHeight but are not subtracted here. The result goes negative when fixed rows
		/// exceed Height.
		/// </summary>
		protected float GetAvailableHeight()
		{
			float availableHeight = 0;

			foreach (Row row in RowHeights.Values)
			{
				if (!row.AutoSize)
				{
					availableHeight += row.Height;
				}
			}

			return Height - availableHeight;
		}

		/// <summary>
		/// Same rule as GetAvailableHeight for columns: Width minus the widths of the non-auto
		/// entries in ColumnWidths.
		/// </summary>
		protected float GetAvailableWidth()
		{
			float availableWidth = 0;

			foreach (Column column in ColumnWidths.Values)
			{
				if (!column.AutoSize)
				{
					availableWidth += column.Width;
				}
			}

			return Width - availableWidth;
		}

		/// <summary>
		/// The origin is X plus the widths of all columns before the cell and Y plus the heights of
		/// all rows above it; the size sums the spanned columns and rows, cut off at the table
		/// edge. A cell at column 1 spanning 3 in a 3-column table gets the widths of columns 1 and
		/// 2 only.
		/// </summary>
		protected RectangleF GetCellRectangle(CellLocation cellLocation, CellDetails cellDetails)
		{
			float x = X;
			float y = Y;
			float width = 0;
			float height = 0;

			for (int i = 0; i < Math.Min(Columns, cellLocation.Column); i++)
			{
				x += GetColumnWidth(i);
			}

			for (int i = 0; i < Math.Min(Rows, cellLocation.Row); i++)
			{
				y += GetRowHeight(i);
			}

			for (int i = cellLocation.Column; i < Math.Min(Columns, (cellLocation.Column + cellDetails.ColumnSpan)); i++)
			{
				width += GetColumnWidth(i);
			}

			for (int i = cellLocation.Row; i < Math.Min(Rows, (cellLocation.Row + cellDetails.RowSpan)); i++)
			{
				height += GetRowHeight(i);
			}

			return new RectangleF(x, y, width, height);
		}

		protected float GetColumnWidth(int column)
		{
			Column col;

			if (ColumnWidths.TryGetValue(column, out col))
			{
				// An auto-sized entry treats Width as a fraction of the width left after fixed
				// columns: with Width 100, fixed columns of 20 and 30 and an auto column of 0.5,
				// this returns 0.5 × 50 = 25.
				if (col.AutoSize)
				{
					return col.Width * GetAvailableWidth();
				}
				else
				{
					return col.Width;
				}
			}
			else
			{
				return DefaultColumnWidth;
			}
		}

		protected float GetRowHeight(int row)
		{
			Row r;

			if (RowHeights.TryGetValue(row, out r))
			{
				// An auto-sized Height is likewise a fraction of GetAvailableHeight.
				if (r.AutoSize)
				{
					return r.Height * GetAvailableHeight();
				}
				else
				{
					return r.Height;
				}
			}
			else
			{
				return DefaultRowHeight;
			}
		}

		/// <summary>
		/// The first entry of Cells that either sits exactly at the location (true) or spans over
		/// it without starting there (false) decides the result. If a location is both stored and
		/// covered by another span, the result depends on enumeration order. A location that is
		/// neither stored nor covered returns false and is never drawn.
		/// </summary>
		protected bool IsCellOrigin(CellLocation cellLocation)
		{
			foreach (KeyValuePair<CellLocation, CellDetails> cell in Cells)
			{
				if ((cellLocation.Row == cell.Key.Row) && (cellLocation.Column == cell.Key.Column))
				{
					return true;
				}
				else if ((cellLocation.Row > cell.Key.Row) && (cellLocation.Column >= cell.Key.Column) && (cellLocation.Row < cell.Key.Row + cell.Value.RowSpan) && (cellLocation.Column < cell.Key.Column + cell.Value.ColumnSpan))
				{
					// The location lies in a span that starts in an earlier row; the next test
					// catches spans that start in an earlier column of the same or an earlier row,
					// so together they match every spanned location except the origin.
					return false;
				}
				else if ((cellLocation.Row >= cell.Key.Row) && (cellLocation.Column > cell.Key.Column) && (cellLocation.Row < cell.Key.Row + cell.Value.RowSpan) && (cellLocation.Column < cell.Key.Column + cell.Value.ColumnSpan))
				{
					return false;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the stored details, or a 1x1 cell with empty text, near alignment and all four
		/// borders; Draw and GetCell build this default for every unstored location, then drop it
		/// because IsCellOrigin is false there.
		/// </summary>
		private CellDetails GetCellDetails(CellLocation cellLocation)
		{
			CellDetails cellDetails;

			if (!Cells.TryGetValue(cellLocation, out cellDetails))
			{
				cellDetails = new CellDetails("", StringAlignment.Near, StringAlignment.Near, 1, 1, null, Borders.Left | Borders.Right | Borders.Top | Borders.Bottom);
			}

			return cellDetails;
		}
		#endregion
	}

	/// <summary>
	/// Width entry for one column: an absolute size when AutoSize is false, otherwise a fraction of
	/// the width left after fixed columns.
	/// </summary>
	public struct Column
	{
		#region Width types
		/// <summary>
		/// Readable names for the autoSize constructor argument.
		/// </summary>
		public const bool AutoWidth = true;
		public const bool FixedWidth = false;
		#endregion

		#region Public
		public Column(bool autoSize, float width)
		{
			this.AutoSize = autoSize;
			this.Width = width;
		}
		#endregion

		#region Properties

		public bool AutoSize { get; set; }
		public float Width { get; set; }
		#endregion
	}

	/// <summary>
	/// Height entry for one row, with the same fixed or fractional meaning as Column.
	/// </summary>
	public struct Row
	{
		#region Height types
		public const bool AutoHeight = true;
		public const bool FixedHeight = false;
		#endregion

		#region Public
		public Row(bool autoSize, float height)
		{
			this.AutoSize = autoSize;
			this.Height = height;
		}
		#endregion

		#region Properties
		public bool AutoSize { get; set; }
		public float Height { get; set; }
		#endregion
	}
	/// <summary>
	/// Row and column pair that keys Cells; as a struct with no custom equality, two instances with
	/// the same row and column compare equal, so a freshly built location finds the stored entry.
	/// </summary>
	public struct CellLocation
	{
		public CellLocation(int row, int column)
		{
			this.Row = row;
			this.Column = column;
		}

		public int Column { get; set; }
		public int Row { get; set; }
	}
}
