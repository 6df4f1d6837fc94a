/*
 * Places a table on a report page by handing all of its layout data to one TablePainter. The
 * serialized Cells, Rows, Columns, ColumnWidths and RowHeights properties read and write the
 * painter's own collections and counts, so setting one replaces the painter's data. Drawing copies
 * the item's position and size into the painter, then lets it paint.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Xml.Serialization;
using OxyPlot;
using Xamarin.Forms;

namespace TalriZa.Model
{
	public class ReportItemTable : ReportItemBase
	{
		#region Private fields
		private TablePainter _painter = new TablePainter();
		#endregion

		#region Constructors
		public ReportItemTable()
		{
		}

		public ReportItemTable(ReportPage parent) : base(parent)
		{
		}
		#endregion

		#region Public fields

		public SerializableDictionary<CellLocation, CellDetails> Cells
		{
			get
			{
				return _painter.Cells;
			}
			set
			{
				_painter.Cells = value;
			}
		}

		public int Columns
		{
			get
			{
				return _painter.Columns;
			}
			set
			{
				_painter.Columns = value;
			}
		}

		public SerializableDictionary<int, Column> ColumnWidths
		{
			get
			{
				return _painter.ColumnWidths;
			}
			set
			{
				_painter.ColumnWidths = value;
			}
		}

		[XmlIgnore]
		public TablePainter Painter
		{
			get
			{
				return this._painter;
			}
		}

		public SerializableDictionary<int, Row> RowHeights
		{
			get
			{
				return _painter.RowHeights;
			}
			set
			{
				_painter.RowHeights = value;
			}
		}

		public int Rows
		{
			get
			{
				return _painter.Rows;
			}
			set
			{
				_painter.Rows = value;
			}
		}
		#endregion

		#region Drawing
		public override void Draw(IPDFRenderContext gr)
		{
			base.Draw(gr);

			// The painter keeps its own X, Y, Width and Height, and auto-sized rows and columns
			// are fractions of those, so the bounds must be copied on every draw before painting.
			_painter.X = X;
			_painter.Y = Y;
			_painter.Width = Width;
			_painter.Height = Height;
			_painter.Draw(gr);
		}
		#endregion
	}
}
