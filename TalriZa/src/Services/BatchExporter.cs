/*
 * Writes one batch to a FlexCel workbook sheet as a bordered, colour-filled report. Export picks
 * or creates the sheet, builds the shared formats and column layout, then calls the section
 * writers in a fixed order. The project, labels, gauge, batch details, note, limits and statistics
 * sections are written only for ExportType.AllData, the readings table always, and the photos for
 * AllData only. Every section writes at the shared _row cursor and moves it down, so sections
 * stack without overlapping. Each section writes its values first and then layers fill, alignment
 * and borders through single-attribute apply masks. Statistics are gathered by
 * UpdateStatisticsRows before SetStatisticCell places them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TalriZa.Portable;
using TalriZa.Model;
using FlexCel.Core;
using OxyPlot;

namespace TalriZa.Services
{
	/// <summary>
	/// One instance holds the cursor, the column positions and the formats for a single sheet.
	/// Export resets _row to 1 and rebuilds every format before writing.
	/// </summary>
	public class BatchExporter
	{
		/// <summary>
		/// Each photo block is 6 columns wide and has 24 rows of image area, followed by a caption
		/// row and two comment rows.
		/// </summary>
		public const int PhotoColumns = 6;
		public const int PhotoRows = 24;

		/// <summary>
		/// Keyed by 0-based batch column index and filled by UpdateStatisticsRows. Each entry holds
		/// that column's formatted statistics.
		/// </summary>
		readonly Dictionary<int, List<FormattedStatistic>> _displayStatistics =
			new Dictionary<int, List<FormattedStatistic>> ();
		readonly Project _project;
		/// <summary>
		/// The column positions start at -1 and get real values only inside Export, which derives
		/// them from Batch.ColumnCount.
		/// </summary>
		int _commentColumn = -1;
		/// <summary>
		/// Each apply mask has every member switched off except one, so a SetCellFormat call that
		/// uses it changes only that attribute.
		/// </summary>
		TFlxApplyFormat _applyBottomFormat;
		TFlxApplyFormat _applyFill;
		TFlxApplyFormat _applyHAlignFormat;
		TFlxApplyFormat _applyLeftFormat;
		TFlxApplyFormat _applyRightFormat;
		TFlxApplyFormat _applyTopFormat;
		TFlxApplyFormat _applyVAlignFormat;
		TFlxApplyFormat _applyWordWrapFormat;
		Batch _batch;
		/// <summary>
		/// Format index returned by AddFormat for the regional date/time number format. It is
		/// reused for the created date, the first and last reading dates and each reading time.
		/// </summary>
		int _dateFormatIndex;
		ExportType _exportType;
		TFlxFormat _fillFormat;
		TFlxFormat _fillFormatWhite;
		int _gridColumn = -1;
		TFlxFormat _leftAlignFormat;
		int _latLongColumn = -1;
		/// <summary>
		/// Rightmost column of the full-width sections (details, note), derived in Export.
		/// </summary>
		int _maxColumn = -1;
		TFlxFormat _rightAlignFormat;
		/// <summary>
		/// 1-based row where the next section starts. Each section leaves one blank row after
		/// itself.
		/// </summary>
		int _row;
		/// <summary>
		/// 1-based sheet index. Export adds sheets until this index exists.
		/// </summary>
		int _sheet;
		bool _showType;
		TFlxFormat _styleFormat;
		TFlxFormat _topAlignFormat;
		/// <summary>
		/// One header per distinct statistic Id, in the order first seen across the batch columns.
		/// This list sets the row order of the statistics section.
		/// </summary>
		List<StatisticHeader> _statisticHeaders = new List<StatisticHeader> ();
		int _photosColumn = -1;
		int _typeColumn = -1;
		TFlxFormat _wordWrapFormat;
		ExcelFile _xls;

		public BatchExporter (ExcelFile xls, Project project, Batch batch, int sheet, bool showType, ExportType exportType)
		{
			_xls = xls;
			_batch = batch;
			_project = project;
			_sheet = sheet;
			_showType = showType;
			_exportType = exportType;
		}

		/// <summary>
		/// Export sets this to _maxColumn + 2, which leaves one empty column between the tables and
		/// the photo blocks.
		/// </summary>
		public int PhotosColumn
		{
			get
			{
				return _photosColumn;
			}

			set
			{
				_photosColumn = value;
			}
		}

		internal Batch Batch
		{
			get
			{
				return _batch;
			}

			set
			{
				_batch = value;
			}
		}

		/// <summary>
		/// These protected internal properties let derived classes that override the virtual
		/// section methods reuse the same formats and layout. They hold Export's values only once
		/// Export has run.
		/// </summary>
		protected internal TFlxApplyFormat ApplyBottomFormat
		{
			get
			{
				return _applyBottomFormat;
			}

			set
			{
				_applyBottomFormat = value;
			}
		}

		protected internal TFlxApplyFormat ApplyFill
		{
			get
			{
				return _applyFill;
			}

			set
			{
				_applyFill = value;
			}
		}

		protected internal TFlxApplyFormat ApplyHAlignFormat
		{
			get
			{
				return _applyHAlignFormat;
			}

			set
			{
				_applyHAlignFormat = value;
			}
		}

		protected internal TFlxApplyFormat ApplyLeftFormat
		{
			get
			{
				return _applyLeftFormat;
			}

			set
			{
				_applyLeftFormat = value;
			}
		}

		protected internal TFlxApplyFormat ApplyRightFormat
		{
			get
			{
				return _applyRightFormat;
			}

			set
			{
				_applyRightFormat = value;
			}
		}

		protected internal TFlxApplyFormat ApplyTopFormat
		{
			get
			{
				return _applyTopFormat;
			}

			set
			{
				_applyTopFormat = value;
			}
		}

		protected internal TFlxApplyFormat ApplyVAlignFormat
		{
			get
			{
				return _applyVAlignFormat;
			}

			set
			{
				_applyVAlignFormat = value;
			}
		}

		protected internal TFlxApplyFormat ApplyWordWrapFormat
		{
			get
			{
				return _applyWordWrapFormat;
			}

			set
			{
				_applyWordWrapFormat = value;
			}
		}

		protected internal int CommentColumn
		{
			get
			{
				return _commentColumn;
			}

			set
			{
				_commentColumn = value;
			}
		}

		protected internal int LatLongColumn
		{
			get
			{
				return _latLongColumn;
			}

			set
			{
				_latLongColumn = value;
			}
		}

		protected internal int DateFormatIndex
		{
			get
			{
				return _dateFormatIndex;
			}

			set
			{
				_dateFormatIndex = value;
			}
		}

		protected internal TFlxFormat FillFormat
		{
			get
			{
				return _fillFormat;
			}

			set
			{
				_fillFormat = value;
			}
		}

		protected internal TFlxFormat LeftAlignFormat
		{
			get
			{
				return _leftAlignFormat;
			}

			set
			{
				_leftAlignFormat = value;
			}
		}

		protected internal int MaxColumn
		{
			get
			{
				return _maxColumn;
			}

			set
			{
				_maxColumn = value;
			}
		}

		protected internal TFlxFormat RightAlignFormat
		{
			get
			{
				return _rightAlignFormat;
			}

			set
			{
				_rightAlignFormat = value;
			}
		}

		/// <summary>
		/// The shared row cursor. An overriding section must leave it past everything it wrote, or
		/// the next section overwrites those rows.
		/// </summary>
		protected internal int Row
		{
			get
			{
				return _row;
			}

			set
			{
				_row = value;
			}
		}

		/// <summary>
		/// UpdateStatisticsRows clears and refills this list on every AddStatistics call.
		/// </summary>
		protected internal List<StatisticHeader> StatisticHeaders
		{
			get
			{
				return _statisticHeaders;
			}

			set
			{
				_statisticHeaders = value;
			}
		}

		protected internal TFlxFormat StyleFormat
		{
			get
			{
				return _styleFormat;
			}

			set
			{
				_styleFormat = value;
			}
		}

		protected internal ExcelFile Xls
		{
			get
			{
				return _xls;
			}

			set
			{
				_xls = value;
			}
		}

		/// <summary>
		/// Places the batch photos in a single vertical strip starting at PhotosColumn. Each image
		/// is scaled to fit its block and centred, with a caption and comment below it. It uses the
		/// formats Export creates.
		/// </summary>
		public void AddPhotos()
		{
			// Ordering by Position fixes the top-to-bottom order of the blocks.
			List<BatchPhoto> photos =
				_batch.GetPhotos ()
				      .Values.OrderBy (x => x.Position)
				      .ToList ();

			// Starts at row 1 rather than _row, so the photos sit beside the tables instead of
			// below them.
			var row = 1;
			var col = PhotosColumn;
			foreach (BatchPhoto photo in photos) {
				// This first anchor spans the whole image area and is used only to measure its
				// size.
				var anchor = new TClientAnchor (
					TFlxAnchorType.MoveAndResize,
					row, 0,
					col, 0,
					row + PhotoRows, 0, col + PhotoColumns, 0);

				double hUnits = 0;
				double wUnits = 0;
				// CalcImageCoords fills hUnits and wUnits with the size of the anchored area.
				anchor.CalcImageCoords (ref hUnits, ref wUnits, _xls);

				// Add a little space between each image and the cell border
				var height = (float)Math.Max (0, wUnits - 8);
				var width = (float)Math.Max (0, hUnits - 8);

				OxyImageRaw oxyImage = new OxyImageRaw (photo.Image);
				float imageWidth = oxyImage.Width;
				float imageHeight = oxyImage.Height;

				float scaleFactor;
				float comparer1 = height / imageWidth;
				float comparer2 = width / imageHeight;

				// Taking the smaller ratio makes the image fit in both directions while keeping
				// its aspect ratio. Example: with wUnits 408 and hUnits 308, height is 400 and
				// width is 300. For an 800x400 image, comparer1 = 0.5 and comparer2 = 0.75, so
				// scaleFactor is 0.5.
				if (comparer2 < comparer1)
				{
					scaleFactor = comparer2;
				}
				else
				{
					scaleFactor = comparer1;
				}

				// Continuing the example: height = 800 * 0.5 = 400 and width = 400 * 0.5 = 200.
				height = imageWidth * scaleFactor;
				width = imageHeight * scaleFactor;

				// The start offsets push the image in by half the unused space and the end offsets
				// pull it back by the same amount, which centres it. In the example, the row
				// offsets are (308-200)/2 = 54 and -54 and the column offsets are (408-400)/2 = 4
				// and -4.
				anchor = new TClientAnchor (
					TFlxAnchorType.MoveAndResize,
					row, (int)(hUnits - width) / 2,
					col, (int)(wUnits - height) / 2,
					row + PhotoRows, (int)(width - hUnits) / 2, col + PhotoColumns, (int)(height - wUnits) / 2,_xls);
				_xls.AddImage (photo.Image, new TImageProperties (anchor, photo.Name));

				// The caption row below the image is one merged strip. The two rows under it are
				// merged into one cell for the comment.
				_xls.MergeCells(row + PhotoRows, col, row + PhotoRows, col + PhotoColumns - 1);
				_xls.MergeCells (row + PhotoRows + 1, col, row + PhotoRows + 2, col + PhotoColumns - 1);

				_xls.SetCellValue (row + PhotoRows, col, photo.Name);
				_xls.SetCellValue (row + PhotoRows + 1, col, photo.Comment);
				_xls.SetCellFormat (row + PhotoRows + 1, col, row + PhotoRows + 2, col + PhotoColumns - 1, _wordWrapFormat, _applyWordWrapFormat);
				// White fill covers only the image rows, not the caption or the comment.
				_xls.SetCellFormat (row, col, row + PhotoRows - 1, col + PhotoColumns - 1, _fillFormatWhite, _applyFill);

				// Draws the outer box around all 27 rows of the block. The top border on the
				// caption row separates the image from its text.
				_xls.SetCellFormat (row, col, row + PhotoRows + 2, col, _styleFormat, _applyLeftFormat);
				_xls.SetCellFormat (row, col + PhotoColumns - 1, row + PhotoRows + 2, col + PhotoColumns - 1, _styleFormat, _applyRightFormat);
				_xls.SetCellFormat (row, col, row, col + PhotoColumns - 1, _styleFormat, _applyTopFormat);
				_xls.SetCellFormat (row + PhotoRows + 2, col, row + PhotoRows + 2, col + PhotoColumns - 1, _styleFormat, _applyBottomFormat);
				_xls.SetCellFormat (row + PhotoRows, col, row + PhotoRows, col + PhotoColumns - 1, _styleFormat, _applyTopFormat);

				// Advances 28 rows: 24 image rows, the caption row, 2 comment rows and 1 blank
				// row. The second block therefore starts at row 29.
				row += PhotoRows + 4;
			}
		}

		/// <summary>
		/// Entry point. It prepares the sheet, formats and column layout, then runs the sections in
		/// order. Each section depends on _row having been advanced by the sections before it.
		/// </summary>
		public void Export ()
		{
			// FlexCel numbers sheets from 1. Blank sheets are appended until index _sheet exists.
			while (_xls.SheetCount < _sheet)
			{
				_xls.AddSheet ();
			}

			_xls.ActiveSheet = _sheet;

			// Picks the first free name: "Name", then "Name (2)", "Name (3)" and so on. The suffix
			// uses the invariant culture.
			string sheetName = Batch.Name;
			int j = 2;
			while (_xls.GetSheetIndex (sheetName, false) != -1)
			{
				sheetName = Batch.Name + " (" + j.ToString (CultureInfo.InvariantCulture) + ")";
				j ++;
			}

			_xls.SheetName = sheetName;

			// Because each mask enables only the listed members, the sections can layer fill,
			// borders and alignment in separate SetCellFormat calls without one call wiping the
			// others.
			_applyFill = new TFlxApplyFormat ();
			_applyFill.SetAllMembers (false);
			_applyFill.FillPattern.FgColor = true;
			_applyFill.FillPattern.Pattern = true;

			_fillFormat = _xls.GetDefaultFormat;
			_fillFormat.FillPattern.Pattern = TFlxPatternStyle.Solid;
			_fillFormat.FillPattern.FgColor = Colors.LightYellow;

			_fillFormatWhite = _xls.GetDefaultFormat;
			_fillFormatWhite.FillPattern.Pattern = TFlxPatternStyle.Solid;
			_fillFormatWhite.FillPattern.FgColor = Colors.White;

			_applyLeftFormat = new TFlxApplyFormat ();
			_applyLeftFormat.SetAllMembers (false);
			_applyLeftFormat.Borders.Left = true;

			_applyRightFormat = new TFlxApplyFormat ();
			_applyRightFormat.SetAllMembers (false);
			_applyRightFormat.Borders.Right = true;

			_applyTopFormat = new TFlxApplyFormat ();
			_applyTopFormat.SetAllMembers (false);
			_applyTopFormat.Borders.Top = true;

			_applyBottomFormat = new TFlxApplyFormat ();
			_applyBottomFormat.SetAllMembers (false);
			_applyBottomFormat.Borders.Bottom = true;

			// The style format carries a medium border on all four sides. The mask passed with it
			// decides which side actually lands on the cells.
			_styleFormat = _xls.GetDefaultFormat;
			_styleFormat.Borders.Left.Style = TFlxBorderStyle.Medium;
			_styleFormat.Borders.Right.Style = TFlxBorderStyle.Medium;
			_styleFormat.Borders.Top.Style = TFlxBorderStyle.Medium;
			_styleFormat.Borders.Bottom.Style = TFlxBorderStyle.Medium;

			_applyWordWrapFormat = new TFlxApplyFormat ();
			_applyWordWrapFormat.SetAllMembers (false);
			_applyWordWrapFormat.WrapText = true;

			_wordWrapFormat = _xls.GetDefaultFormat;
			_wordWrapFormat.WrapText = true;

			_applyHAlignFormat = new TFlxApplyFormat ();
			_applyHAlignFormat.SetAllMembers (false);
			_applyHAlignFormat.HAlignment = true;

			_applyVAlignFormat = new TFlxApplyFormat ();
			_applyVAlignFormat.SetAllMembers (false);
			_applyVAlignFormat.VAlignment = true;

			_leftAlignFormat = _xls.GetDefaultFormat;
			_leftAlignFormat.HAlignment = THFlxAlignment.left;

			_topAlignFormat = _xls.GetDefaultFormat;
			_topAlignFormat.VAlignment = TVFlxAlignment.top;

			RightAlignFormat = _xls.GetDefaultFormat;
			RightAlignFormat.HAlignment = THFlxAlignment.right;

			// The date format is registered once, and its index is reused for every date cell.
			TFlxFormat dateFormat = _xls.GetDefaultFormat;
			dateFormat.Format = TFlxNumberFormat.RegionalDateTimeString;
			_dateFormatIndex = _xls.AddFormat (dateFormat);

			_row = 1;
			// Column 1 holds the reading number and column 2 the date/time. FlexCel widths are in
			// 1/256ths of a character, so 2304 is 9 characters.
			_xls.SetColWidth (1, 2304);
			_xls.SetColWidth (2, 6144);

			// Each batch column takes two sheet columns: the value at 3 + 2i and its unit at 4 +
			// 2i.
			for (int i = 0; i < Batch.ColumnCount; i++)
			{
				_xls.SetColWidth (3 + i * 2, 2560);
				_xls.SetColWidth (3 + i * 2 + 1, 1536);
			}

			// Works out to 2n + 2, the last unit column. For example, n = 3 uses columns 3 to 8,
			// so _maxColumn is 8.
			_maxColumn = 3 + (Batch.ColumnCount - 1) * 2 + 1;

			// With n = 3 and the type shown: type is column 9, grid and comment share 10, location
			// is 11, and _maxColumn becomes 11.
			if (_showType)
			{
				_typeColumn = 3 + Batch.ColumnCount * 2;
				_gridColumn = 3 + Batch.ColumnCount * 2 + 1;
				_commentColumn = 3 + Batch.ColumnCount * 2 + 1;
				_latLongColumn = 3 + Batch.ColumnCount * 2 + 2;

				_xls.SetColWidth (_typeColumn, 1536);
				_xls.SetColWidth (_commentColumn, 8448);
				_xls.SetColWidth (_latLongColumn, 8448);

				_maxColumn = Math.Max(_maxColumn, Math.Max (_typeColumn, _latLongColumn));
			}
			else
			{
				// Without the type column, the comment column directly follows the last unit
				// column. For n = 3, comment is 9, location is 10 and _maxColumn is 10.
				_gridColumn = 3 + Batch.ColumnCount * 2;
				_commentColumn = 3 + Batch.ColumnCount * 2;
				_latLongColumn = 3 + Batch.ColumnCount * 2 + 1;

				if (Batch.ColumnCount > 1)
				{
					_xls.SetColWidth (_commentColumn, 9984);
					_xls.SetColWidth (_latLongColumn, 9984);

					_maxColumn = Math.Max(_maxColumn, _latLongColumn);
				} 
				else
				{
					// With one batch column: comment is 5, location is 6 and _maxColumn becomes 7.
					// Column 7 is given a narrow width, and the full-width sections extend to it.
					_maxColumn = Math.Max(_maxColumn, _latLongColumn + 1);

					_xls.SetColWidth (_commentColumn, 8448);
					_xls.SetColWidth (_latLongColumn, 8448);
					_xls.SetColWidth (_maxColumn, 1536);
				}
			}

			PhotosColumn = _maxColumn + 2;

			// The order of these blocks fixes the vertical order of the sections, since each one
			// starts at the _row left by the previous one.
			if (_exportType == ExportType.AllData)
			{
				AddDetails ();
			}
			if (_exportType == ExportType.AllData)
			{
				AddNote ();
			}
			if (_exportType == ExportType.AllData)
			{
				AddLimits ();
			}
			if (_exportType == ExportType.AllData)
			{
				AddStatistics ();
			}

			// The readings table is written for every export type. For other types it starts at
			// row 1.
			AddReadings ();

			if (_exportType == ExportType.AllData)
			{
				AddPhotos ();
			}
		}

		/// <summary>
		/// Example: ("Depth", "m") returns "Depth (m)". With an empty unit, only the column name is
		/// returned.
		/// </summary>
		public string GetColumnAndUnitString (string columnName, string unitName)
		{

			if (unitName != "") {
                return String.Format("{0} ({1})", columnName, unitName);
			}

			return columnName;
		}

		/// <summary>
		/// Project, then labels, then gauge, then batch. The project and labels blocks write
		/// nothing when there is no project.
		/// </summary>
		protected virtual void AddDetails ()
		{
			AddDetailsProject ();
			AddDetailsLabels ();
			AddDetailsGauge ();
			AddDetailsBatch ();
		}

		/// <summary>
		/// Each details block puts a heading merged across columns 1 to _maxColumn, then rows with
		/// the label merged over columns 1 to 4 and the value merged over 5 to _maxColumn.
		/// </summary>
		protected virtual void AddDetailsBatch ()
		{
			var heading = _row;

			_xls.MergeCells (_row, 1, _row, _maxColumn);
			_xls.SetCellValue (_row, 1, AppResources.Batch);
			_row += 1;

			_xls.MergeCells (_row, 1, _row, 4);
			_xls.SetCellValue (_row, 1, AppResources.Name);
			_xls.MergeCells (_row, 5, _row, _maxColumn);
			_xls.SetCellValue (_row, 5, _batch.Name);
			_row += 1;

			_xls.MergeCells (_row, 1, _row, 4);
			_xls.SetCellValue (_row, 1, AppResources.Location);
			_xls.MergeCells (_row, 5, _row, _maxColumn);
			_xls.SetCellValue (_row, 5, _batch.PathInProject);
			_row += 1;

			_xls.MergeCells (_row, 1, _row, 4);
			_xls.SetCellValue (_row, 1, AppResources.CreatedDate);
			_xls.MergeCells (_row, 5, _row, _maxColumn);
			_xls.SetCellValue (_row, 5, _batch.CreatedDate, _dateFormatIndex);
			_row += 1;

			// The first and last reading date rows appear only for batches with date/time. Their
			// value cells stay empty when no reading is included.
			if (_batch.HasDateTime)
			{
				_xls.MergeCells (_row, 1, _row, 4);
				_xls.SetCellValue (_row, 1, AppResources.FirstReadingDate);
				_xls.MergeCells (_row, 5, _row, _maxColumn);
				if (_batch.IncludedCount > 0)
				{
					_xls.SetCellValue (_row, 5, _batch.FromDate, _dateFormatIndex);
				}
				_row += 1;

				_xls.MergeCells (_row, 1, _row, 4);
				_xls.SetCellValue (_row, 1, AppResources.LastReadingDate);
				_xls.MergeCells (_row, 5, _row, _maxColumn);
				if (_batch.IncludedCount > 0)
				{
					_xls.SetCellValue (_row, 5, _batch.ToDate, _dateFormatIndex);
				}
				_row += 1;
			}

			// Lists one offset per column returned by
			// GetVisibleColumnIndexesForLimitsStatisticsCharts, each formatted with that column's
			// units and joined with ", ".
			if (_batch.HasOffset)
			{
				_xls.MergeCells (_row, 1, _row, 4);
				_xls.SetCellValue (_row, 1, AppResources.Offset);
				_xls.MergeCells (_row, 5, _row, _maxColumn);
				string offset = "";
				int[] indices = Batch.GetVisibleColumnIndexesForLimitsStatisticsCharts ();
				for (int i = 0; i < indices.Length; i++) {
					BaseUnits units = Batch.GetColumn (indices [i]).GetUnits ();
					if (offset != "")
					{
						offset += ", ";
					}
					offset += units.ToDisplayStringWithUnit (_batch.GetOffsetValue (indices [i]));
				}
				_xls.SetCellValue (_row, 5, offset);
				_row += 1;
			}

			// Left-aligns the value cells, fills the heading and label columns yellow, then draws
			// the outer box, a divider after column 4 and a bottom line under the last row.
			_xls.SetCellFormat (heading, 5, _row - 1, 5, _leftAlignFormat, _applyHAlignFormat);

			_xls.SetCellFormat (heading, 1, heading, _maxColumn, _fillFormat, _applyFill);
			_xls.SetCellFormat (heading, 1, _row - 1, 4, _fillFormat, _applyFill);

			_xls.SetCellFormat (heading, 1, heading, _maxColumn, _styleFormat, _applyTopFormat);
			_xls.SetCellFormat (heading, 1, heading, _maxColumn, _styleFormat, _applyBottomFormat);
			_xls.SetCellFormat (heading, 1, _row - 1, 1, _styleFormat, _applyLeftFormat);
			_xls.SetCellFormat (heading, _maxColumn, _row - 1, _maxColumn, _styleFormat, _applyRightFormat);
			_xls.SetCellFormat (heading, 4, _row - 1, 4, _styleFormat, _applyRightFormat);
			_xls.SetCellFormat (_row - 1, 1, _row - 1, _maxColumn, _styleFormat, _applyBottomFormat);
			_row += 1;
		}

		/// <summary>
		/// Same block layout as the batch details, with three fixed rows: type, PCB id and gauge
		/// id.
		/// </summary>
		protected virtual void AddDetailsGauge ()
		{
			var heading = _row;

			_xls.MergeCells (_row, 1, _row, _maxColumn);
			_xls.SetCellValue (_row, 1, AppResources.Gauge);
			_row += 1;

			_xls.MergeCells (_row, 1, _row, 4);
			_xls.SetCellValue (_row, 1, AppResources.Type);
			_xls.MergeCells (_row, 5, _row, _maxColumn);
			_xls.SetCellValue (_row, 5, _batch.GaugeType);
			_row += 1;

			_xls.MergeCells (_row, 1, _row, 4);
            _xls.SetCellValue(_row, 1, AppResources.PCBSerialNumber);
			_xls.MergeCells (_row, 5, _row, _maxColumn);
			_xls.SetCellValue (_row, 5, _batch.GaugePCBId);
			_row += 1;

			_xls.MergeCells (_row, 1, _row, 4);
            _xls.SetCellValue(_row, 1, AppResources.SerialNumber);
			_xls.MergeCells (_row, 5, _row, _maxColumn);
			_xls.SetCellValue (_row, 5, _batch.GaugeId);
			_row += 1;

			_xls.SetCellFormat (heading, 5, _row - 1, 5, _leftAlignFormat, _applyHAlignFormat);

			_xls.SetCellFormat (heading, 1, heading, _maxColumn, _fillFormat, _applyFill);
			_xls.SetCellFormat (heading, 1, _row - 1, 4, _fillFormat, _applyFill);

			_xls.SetCellFormat (heading, 1, heading, _maxColumn, _styleFormat, _applyTopFormat);
			_xls.SetCellFormat (heading, 1, heading, _maxColumn, _styleFormat, _applyBottomFormat);
			_xls.SetCellFormat (heading, 1, _row - 1, 1, _styleFormat, _applyLeftFormat);
			_xls.SetCellFormat (heading, _maxColumn, _row - 1, _maxColumn, _styleFormat, _applyRightFormat);
			_xls.SetCellFormat (heading, 4, _row - 1, 4, _styleFormat, _applyRightFormat);
			_xls.SetCellFormat (_row - 1, 1, _row - 1, _maxColumn, _styleFormat, _applyBottomFormat);
			_row += 1;
		}

		/// <summary>
		/// Only label slots 0 to 4 are checked, and missing slots are skipped. A batch value is
		/// matched by the project label's description, and the value cell stays empty when the
		/// batch has no label with that description. With no project labels at all, nothing is
		/// written and _row is unchanged.
		/// </summary>
		protected virtual void AddDetailsLabels ()
		{
			if (_project == null)
				return;

			Dictionary<int, ProjectBatchLabel> projectLabels = _project.GetBatchLabels ();
			Dictionary<string, BatchLabel> batchLabels = _batch.GetLabels ();

			if (projectLabels.Count > 0) {
				var heading = _row;

				_xls.MergeCells (_row, 1, _row, _maxColumn);
				_xls.SetCellValue (_row, 1, AppResources.Labels);
				_row += 1;

				for (int i = 0; i < 5; i++) {
					ProjectBatchLabel projectBatchLabel;
					if (!projectLabels.TryGetValue (i, out projectBatchLabel))
					{
						continue;
					}

					_xls.MergeCells (_row, 1, _row, 4);
					_xls.SetCellValue (_row, 1, projectBatchLabel.Description);
					_xls.MergeCells (_row, 5, _row, _maxColumn);

					BatchLabel batchLabel;
					if (batchLabels.TryGetValue (projectBatchLabel.Description, out batchLabel))
					{
						_xls.SetCellValue (_row, 5, batchLabel.Value);
					}

					_row += 1;
				}

				_xls.SetCellFormat (heading, 5, _row - 1, 5, _leftAlignFormat, _applyHAlignFormat);

				_xls.SetCellFormat (heading, 1, heading, _maxColumn, _fillFormat, _applyFill);
				_xls.SetCellFormat (heading, 1, _row - 1, 4, _fillFormat, _applyFill);

				_xls.SetCellFormat (heading, 1, heading, _maxColumn, _styleFormat, _applyTopFormat);
				_xls.SetCellFormat (heading, 1, heading, _maxColumn, _styleFormat, _applyBottomFormat);
				_xls.SetCellFormat (heading, 1, _row - 1, 1, _styleFormat, _applyLeftFormat);
				_xls.SetCellFormat (heading, _maxColumn, _row - 1, _maxColumn, _styleFormat, _applyRightFormat);
				_xls.SetCellFormat (heading, 2, _row - 1, 4, _styleFormat, _applyRightFormat);
				_xls.SetCellFormat (_row - 1, 1, _row - 1, _maxColumn, _styleFormat, _applyBottomFormat);
				_row += 1;
			}
		}

		/// <summary>
		/// Writes a name row, then one row per project label in the dictionary's enumeration order.
		/// </summary>
		protected virtual void AddDetailsProject ()
		{
			if (_project == null)
				return;

			var heading = _row;

			_xls.MergeCells (_row, 1, _row, _maxColumn);
			_xls.SetCellValue (_row, 1, AppResources.Project);
			_row += 1;

			_xls.MergeCells (_row, 1, _row, 4);
			_xls.SetCellValue (_row, 1, AppResources.Name);
			_xls.MergeCells (_row, 5, _row, _maxColumn);
			_xls.SetCellValue (_row, 5, _project.Name);
			_row += 1;

			foreach (KeyValuePair<int, ProjectLabel> item in _project.GetLabels())
			{
				_xls.MergeCells (_row, 1, _row, 4);
				_xls.SetCellValue (_row, 1, item.Value.Description);
				_xls.MergeCells (_row, 5, _row, _maxColumn);
				_xls.SetCellValue (_row, 5, item.Value.Value);
				_row += 1;
			}

			_xls.SetCellFormat (heading, 5, _row - 1, 5, _leftAlignFormat, _applyHAlignFormat);

			_xls.SetCellFormat (heading, 1, heading, _maxColumn, _fillFormat, _applyFill);
			_xls.SetCellFormat (heading, 1, _row - 1, 4, _fillFormat, _applyFill);

			_xls.SetCellFormat (heading, 1, heading, _maxColumn, _styleFormat, _applyTopFormat);
			_xls.SetCellFormat (heading, 1, heading, _maxColumn, _styleFormat, _applyBottomFormat);
			_xls.SetCellFormat (heading, 1, _row - 1, 1, _styleFormat, _applyLeftFormat);
			_xls.SetCellFormat (heading, _maxColumn, _row - 1, _maxColumn, _styleFormat, _applyRightFormat);
			_xls.SetCellFormat (heading, 2, _row - 1, 4, _styleFormat, _applyRightFormat);
			_xls.SetCellFormat (_row - 1, 1, _row - 1, _maxColumn, _styleFormat, _applyBottomFormat);
			_row += 1;
		}

		/// <summary>
		/// A table with one header row of column names over each value/unit pair, then one row per
		/// limit id. Columns 1 and 2 hold the limit name. The header cells over columns 1 and 2
		/// stay empty.
		/// </summary>
		protected virtual void AddLimits ()
		{
			var heading = _row;

			for (int i = 0; i < Batch.ColumnCount; i++)
			{
				BatchColumn col = Batch.GetColumn (i);
				_xls.MergeCells (_row, 3 + i * 2, _row, 3 + i * 2 + 1);
				_xls.SetCellValue (_row, 3 + i * 2, col.Name);
			}

			_row += 1;
			List<string> ids = _batch.GetLimitIds().ToList();

			foreach (string id in ids)
			{

				_xls.MergeCells (_row, 1, _row, 2);
				_xls.SetCellValue (_row, 1, _batch.GetRawLimitName (id));
				for (int i = 0; i < Batch.ColumnCount; i++)
				{
					BaseUnits units = Batch.GetColumn (i).GetUnits ();
					// A number format built from the display unit's resolution is added for each
					// limit row and column.
					TFlxFormat format = _xls.GetDefaultFormat;
					format.Format = units.DisplayUnit.StringResolution;
					int index = _xls.AddFormat (format);

					// A limit disabled for a column leaves both its value and unit cells empty.
					if (_batch.GetLimitEnabled (i, id))
					{

						_xls.SetCellValue (_row, 3 + i * 2, units.ToDisplayString (_batch.GetLimitValue (i, id)), index);
						_xls.SetCellValue (_row, 3 + i * 2 + 1, units.DisplayUnit.ShortName);
					}
				}
				_row += 1;
			}

			for (int i = 0; i < Batch.ColumnCount; i++)
			{
				_xls.SetCellFormat (heading, 3 + i * 2, _row - 1, 3 + i * 2, _styleFormat, _applyLeftFormat);
				_xls.SetCellFormat (heading, 3 + i * 2 + 1, _row - 1, 3 + i * 2 + 1, _styleFormat, _applyRightFormat);
				_xls.SetCellFormat (heading, 3 + i * 2, _row - 1, 3 + i * 2, RightAlignFormat, _applyHAlignFormat);
			}

			// The fill and outline reach only the last unit column, not _maxColumn, so this table
			// is as wide as the batch columns alone.
			_xls.SetCellFormat (heading, 1, heading, 3 + (Batch.ColumnCount - 1) * 2 + 1, _fillFormat, _applyFill);
			_xls.SetCellFormat (heading, 1, _row - 1, 2, _fillFormat, _applyFill);

			_xls.SetCellFormat (heading, 1, heading, 3 + (Batch.ColumnCount - 1) * 2 + 1, _styleFormat, _applyTopFormat);
			_xls.SetCellFormat (heading, 1, heading, 3 + (Batch.ColumnCount - 1) * 2 + 1, _styleFormat, _applyBottomFormat);
			_xls.SetCellFormat (_row - 1, 1, _row - 1, 3 + (Batch.ColumnCount - 1) * 2 + 1, _styleFormat, _applyBottomFormat);
			_xls.SetCellFormat (heading, 1, _row - 1, 1, _styleFormat, _applyLeftFormat);
			_row += 1;
		}

		/// <summary>
		/// The note is converted from RTF to text and placed in one merged, wrapped, top-aligned
		/// cell four rows tall, under a yellow heading.
		/// </summary>
		protected virtual void AddNote ()
		{
			var heading = _row;

			_xls.MergeCells (_row, 1, _row, _maxColumn);
			_xls.SetCellValue (_row, 1, AppResources.Note);
			_row += 1;

			var note = _row;

			_xls.SetCellValue (_row, 1, RTFHelper.RTFToString(_batch.Note, int.MaxValue));
			// If the note starts at row 20, this merges rows 20 to 23. The following += 1 moves
			// past them, so the bottom border lands on row 23.
			_row += 3;
			_xls.MergeCells (note, 1, _row, _maxColumn);
			_xls.SetCellFormat (note, 1, _row, _maxColumn, _wordWrapFormat, _applyWordWrapFormat);
			_xls.SetCellFormat (note, 1, _row, _maxColumn, _topAlignFormat, _applyVAlignFormat);
			_row += 1;

			_xls.SetCellFormat (heading, 1, heading, _maxColumn, _fillFormat, _applyFill);
			_xls.SetCellFormat (heading, 1, heading, _maxColumn, _styleFormat, _applyTopFormat);
			_xls.SetCellFormat (heading, 1, heading, _maxColumn, _styleFormat, _applyBottomFormat);
			_xls.SetCellFormat (_row - 1, 1, _row - 1, _maxColumn, _styleFormat, _applyBottomFormat);
			_xls.SetCellFormat (heading, 1, _row - 1, 1, _styleFormat, _applyLeftFormat);
			_xls.SetCellFormat (heading, _maxColumn, _row - 1, _maxColumn, _styleFormat, _applyRightFormat);
			_row += 1;
		}

		/// <summary>
		/// Writes the readings table: a header row, then one row per included reading. Each value
		/// cell uses a number format built from its column's display unit.
		/// </summary>
		protected virtual void AddReadings ()
		{
			var heading = _row;
			var data = _batch.RowCount;
			Dictionary<int, IBatchReading> batchRowList = _batch.GetReadings ();
			// One format index per batch column, added in column order, so formats[j] matches
			// column j in the data loop.
			var formats = new List<int> ();

			_xls.SetCellValue (_row, 1, AppResources.Number);
			_xls.SetCellValue (_row, 2, AppResources.DateTime);

			for (int i = 0; i < Batch.ColumnCount; i++)
			{
				BatchColumn col = Batch.GetColumn (i);
				BaseUnits units = col.GetUnits ();

				_xls.MergeCells (_row, 3 + i * 2, _row, 3 + i * 2 + 1);
				_xls.SetCellValue (_row, 3 + i * 2, GetColumnAndUnitString(col.Name, units.DisplayUnit.ShortName));
				_xls.SetCellFormat (_row, 3 + i * 2, _row, 3 + i * 2 + 1, _wordWrapFormat, _applyWordWrapFormat);

				// A taller header row leaves room for the wrapped "name (unit)" titles.
				_xls.SetRowHeight (_row, 600);
				TFlxFormat colFormat = _xls.GetDefaultFormat;
				colFormat.Format = units.DisplayUnit.StringResolution;
				formats.Add (_xls.AddFormat (colFormat));
			}

			if (_showType)
			{
				_xls.SetCellValue (_row, _typeColumn, AppResources.Type);
			}

			_xls.SetCellValue (_row, _commentColumn, AppResources.Note);

			_xls.SetCellValue (_row, _latLongColumn, AppResources.Location);

			_row += 1;

			// Readings are looked up by keys 0 to RowCount - 1. Only readings flagged
			// IncludeInStats get a row, so excluded readings leave no gap. Column 1 shows
			// reading.Id, not the loop index.
			for (int i = 0; i < data; i++)
			{
				IBatchReading reading = batchRowList [i];

				if ((reading.Flags & BatchReadingFlags.IncludeInStats) == BatchReadingFlags.IncludeInStats)
				{
					_xls.SetCellValue (_row, 1, reading.Id);
					if (_batch.HasDateTime)
					{
						_xls.SetCellValue (_row, 2, reading.Time, _dateFormatIndex);
					}

					for (int j = 0; j < Batch.ColumnCount; j++)
					{
						BaseUnits units = Batch.GetColumn (j).GetUnits ();
						// NaN values leave the value cell empty. Other values are converted to the
						// display unit before writing.
						if (!double.IsNaN (reading [j]))
						{
							_xls.SetCellValue (_row, 3 + j * 2, units.ToDisplayValue (reading [j]), formats [j]);
						}
					}

					if (_showType)
					{
						_xls.SetCellValue (_row, _typeColumn, reading.Type);
					}

					_xls.SetCellValue (_row, _commentColumn, reading.Comment);

					// The location is written only when both coordinates are present, as text such
					// as "51.5° -0.1°". The doubles are turned into text with the current
					// culture's default formatting.
					if (!double.IsNaN (reading.Latitude) && !double.IsNaN (reading.Longitude))
					{
						_xls.SetCellValue (_row, _latLongColumn, reading.Latitude + "° " + reading.Longitude + "°");
					}

					_row += 1;
				}
			}
			for (int i = 0; i < Batch.ColumnCount; i++)
			{
				_xls.SetCellFormat (heading, 3 + i * 2, _row - 1, 3 + i * 2, _styleFormat, _applyLeftFormat);
				_xls.SetCellFormat (heading, 3 + i * 2 + 1, _row - 1, 3 + i * 2 + 1, _styleFormat, _applyRightFormat);
			}
			// Right-aligns every data column from 3 through the location column, including the
			// type and note columns.
			_xls.SetCellFormat (heading, 3, _row - 1, _latLongColumn, RightAlignFormat, _applyHAlignFormat);
			_xls.SetCellFormat (heading, 1, heading, _latLongColumn, _fillFormat, _applyFill);
			_xls.SetCellFormat (heading, 1, _row - 1, 2, _fillFormat, _applyFill);

			_xls.SetCellFormat (heading, 1, heading, _latLongColumn, _styleFormat, _applyTopFormat);
			_xls.SetCellFormat (heading, 1, heading, _latLongColumn, _styleFormat, _applyBottomFormat);
			_xls.SetCellFormat (_row - 1, 1, _row - 1, _latLongColumn, _styleFormat, _applyBottomFormat);
			_xls.SetCellFormat (heading, 1, _row - 1, 1, _styleFormat, _applyLeftFormat);
			if (_showType)
			{
				_xls.SetCellFormat (heading, _typeColumn, _row - 1, _typeColumn, _styleFormat, _applyRightFormat);
			}
			_xls.SetCellFormat (heading, _commentColumn, _row - 1, _commentColumn, _styleFormat, _applyRightFormat);
			_xls.SetCellFormat (heading, _latLongColumn, _row - 1, _latLongColumn, _styleFormat, _applyRightFormat);
			_row += 1;
		}

		/// <summary>
		/// UpdateStatisticsRows must run first, because it fills the headers and per-column
		/// statistics that SetStatisticCell reads. The layout mirrors the limits table: column
		/// names on top, then one row per statistic header.
		/// </summary>
		protected virtual void AddStatistics ()
		{
			UpdateStatisticsRows ();

			var heading = _row;

			for (int i = 0; i < Batch.ColumnCount; i++)
			{
				BatchColumn col = Batch.GetColumn (i);
				_xls.MergeCells (_row, 3 + i * 2, _row, 3 + i * 2 + 1);
				_xls.SetCellValue (_row, 3 + i * 2, col.Name);
			}

			_row += 1;

			// Columns 1 and 2 are merged for the statistic's label. Each batch column gets its
			// cell pair from SetStatisticCell.
			for (int i = 0; i < _statisticHeaders.Count; i++)
			{
				_xls.MergeCells (_row, 1, _row, 2);
				_xls.SetCellValue (_row, 1, _statisticHeaders[i].Header);

				for (int j = 0; j < Batch.ColumnCount; j++)
				{
					SetStatisticCell (_row, 3 + j * 2, i, j);
				}
				_row += 1;
			}

			for (int i = 0; i < Batch.ColumnCount; i++)
			{
				_xls.SetCellFormat (heading, 3 + i * 2, _row - 1, 3 + i * 2, _styleFormat, _applyLeftFormat);
				_xls.SetCellFormat (heading, 3 + i * 2 + 1, _row - 1, 3 + i * 2 + 1, _styleFormat, _applyRightFormat);
				_xls.SetCellFormat (heading, 3 + i * 2, _row - 1, 3 + i * 2, RightAlignFormat, _applyHAlignFormat);
			}

			_xls.SetCellFormat (heading, 1, heading, 3 + (Batch.ColumnCount - 1) * 2 + 1, _fillFormat, _applyFill);
			_xls.SetCellFormat (heading, 1, _row - 1, 2, _fillFormat, _applyFill);

			_xls.SetCellFormat (heading, 1, heading, 3 + (Batch.ColumnCount - 1) * 2 + 1, _styleFormat, _applyTopFormat);
			_xls.SetCellFormat (heading, 1, heading, 3 + (Batch.ColumnCount - 1) * 2 + 1, _styleFormat, _applyBottomFormat);
			_xls.SetCellFormat (_row - 1, 1, _row - 1, 3 + (Batch.ColumnCount - 1) * 2 + 1, _styleFormat, _applyBottomFormat);
			_xls.SetCellFormat (heading, 1, _row - 1, 1, _styleFormat, _applyLeftFormat);
			_row += 1;
		}

		/// <summary>
		/// Finds, in the given batch column, the statistic whose Id matches the header at
		/// headerIndex. If that column has none, both cells stay empty.
		/// </summary>
		protected void SetStatisticCell (int gridRow, int gridColumn, int headerIndex, int batchColumnIndex)
		{
			FormattedStatistic statistic =
				_displayStatistics [batchColumnIndex]
					.Find (x => x.Id == _statisticHeaders [headerIndex].Id);

			if (statistic != null)
			{
				TFlxFormat format = _xls.GetDefaultFormat;
				// A raw value with a known decimal count is written as a number with a matching
				// format. For example, 2 decimals gives "0.00", and 0 or fewer gives "0". The raw
				// unit goes in the cell to its right.
				if (statistic.RawValue.HasValue && statistic.RawDecimalPoint != null)
				{
					format.Format = (statistic.RawDecimalPoint.Value <= 0 ? 
						"0" : "0." + new string ('0', statistic.RawDecimalPoint.Value));
					int indexDecimal = _xls.AddFormat (format);

					_xls.SetCellValue (gridRow, gridColumn, statistic.RawValue.Value, indexDecimal);
					_xls.SetCellValue (gridRow, gridColumn + 1, statistic.RawUnit);
				}
				else {
					// Otherwise the preformatted text is written, and the unit cell stays empty.
					_xls.SetCellValue (gridRow, gridColumn, statistic.Value);
				}
			}
		}

		/// <summary>
		/// Rebuilds both statistics collections from a fresh statistics object, so repeated calls
		/// do not accumulate rows.
		/// </summary>
		protected virtual void UpdateStatisticsRows ()
		{
			_displayStatistics.Clear ();
			_statisticHeaders.Clear ();

			IBatchStatistics statistics = _batch.NewStatistics ();
			statistics.Update (false);

			for (int i = 0; i < _batch.ColumnCount; i++)
			{
				BatchColumnStatistics batchColumnStatistics = statistics.GetBatchColumnStatistics (i);
				List<FormattedStatistic> displayStats = batchColumnStatistics.GetFormattedStatistics ();

				_displayStatistics.Add (i, displayStats);

				foreach (FormattedStatistic statistic in displayStats)
				{

					FormattedStatistic stat = statistic;
					// Headers are de-duplicated by Id across columns. Example: column 0 has Mean
					// and Max, column 1 has Mean and Min. The headers become Mean, Max, Min, and
					// column 0's Min cell stays empty.
					if (
						_statisticHeaders.Any (x => x.Id == stat.Id)
					)
					{
						continue;
					}

					_statisticHeaders.Add (new StatisticHeader {
						Id = statistic.Id,
						Header = statistic.Header
					});
				}
			}
		}

		/// <summary>
		/// Id matches a header to each column's FormattedStatistic. Header is the label text
		/// written in columns 1 and 2.
		/// </summary>
		public struct StatisticHeader
		{
			public string Header { get; set; }

			public string Id { get; set; }
		}
	}
}
