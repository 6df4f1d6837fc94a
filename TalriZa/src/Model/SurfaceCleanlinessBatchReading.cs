/*
 * Holds one surface cleanliness reading and, for an extended reading, turns its measurement map
 * into summary columns, a stored blob and three plots. SetMeasurements and SetRaw both fill the
 * shared _data record and then call UpdateColumns, which copies the record's mean and quadrant
 * means into the reading's columns, so either path leaves the columns matching the record. GetRaw
 * and SetRaw carry the record through the first column as raw bytes by marshalling the struct. The
 * plot builders read the same record and judge each measurement against the limits of the batch's
 * first column. A second class lays out the batch's readings as a report item below the page
 * header.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SQLitePCL.pretty;

namespace TalriZa.Model
{
	/// <summary>
	/// A surface cleanliness reading. An extended reading holds the gauge's map of conductivity
	/// measurements over the sensor, laid out row by row, MapColumns to a row; its overall value is
	/// their mean, and each quadrant's value the mean of that quarter of the map. The map is kept
	/// as the SurfaceCleanlinessData record in the first column.
	/// </summary>
	public class SurfaceCleanlinessBatchReading : BatchReading<SurfaceCleanlinessBatch>
	{
		/// <summary>
		/// Row width of the map. MapRows and QuadrantOf both derive positions from it, so changing
		/// it moves every cell and every quadrant boundary.
		/// </summary>
		public const int MapColumns = 14;

		/// <summary>
		/// The record behind an extended reading. SetRaw replaces it whole and SetMeasurements
		/// rebuilds it.
		/// </summary>
		private SurfaceCleanlinessData _data;

		public SurfaceCleanlinessBatchReading(SurfaceCleanlinessBatch batch, int columnCount, BatchReadingFlags flags, int modified)
			: base(batch, columnCount, flags, modified)
		{
			// Runs before any member reads the record's measurements; SetMeasurements repeats it
			// before each fill.
			_data.Initialise();
		}

		/// <summary>
		/// SetRaw sets this when a blob arrives. While it is false, Conductivity and GetQuadrant
		/// read the plain columns instead of the record.
		/// </summary>
		public bool ExtendedReading { get; set; }

		public double Conductivity => ExtendedReading ? _data.Conductivity : this[0];

		public double Min => _data.Min;

		public double Max => _data.Max;

		/// <summary>
		/// Rows are rounded up, so a partial last row still counts: 30 measurements give (30 + 13)
		/// / 14 = 3 rows, and the last row holds 2 cells.
		/// </summary>
		private int MapRows => (_data.Measurements.Length + MapColumns - 1) / MapColumns;

		/// <summary>
		/// The share of the map's measurements within the batch's limits.
		/// </summary>
		public double PassPercent => _data.Measurements.Length == 0 ? 0 : _data.Measurements.Count(m => Passes(m)) / (double)_data.Measurements.Length;

		/// <summary>
		/// An empty map gives 0 for both shares rather than 1 here. The result is a fraction from 0
		/// to 1, for example 0.25 when three of four measurements pass.
		/// </summary>
		public double FailPercent => _data.Measurements.Length == 0 ? 0 : 1 - PassPercent;

		/// <summary>
		/// Quadrants 0 to 3: top left, top right, bottom left, bottom right.
		/// </summary>
		public double GetQuadrant(int quadrant)
		{
			// A plain reading keeps quadrant n in column n + 1, after the overall value in column
			// 0.
			return ExtendedReading ? _data.Quadrant[quadrant] : this[quadrant + 1];
		}

		public void SetMeasurements(float[] measurements)
		{
			// The record is reset first. Cells beyond a short input keep whatever Initialise set,
			// and a longer input is cut to the record's length.
			_data.Initialise();
			for (var i = 0; i < Math.Min(measurements.Length, _data.Measurements.Length); i++)
			{
				_data.Measurements[i] = measurements[i];
			}

			// Mean, minimum and maximum are taken over the whole record, including cells the input
			// did not fill.
			var values = _data.Measurements.Select(m => (float)m).ToArray();
			_data.Conductivity = values.Average();
			_data.Min = values.Min();
			_data.Max = values.Max();
			for (var quadrant = 0; quadrant < 4; quadrant++)
			{
				// Each measurement is picked by its position in the map. A quadrant with no cells
				// gets 0 rather than an average of nothing.
				var inQuadrant = values.Where((v, i) => QuadrantOf(i) == quadrant).ToArray();
				_data.Quadrant[quadrant] = inQuadrant.Length == 0 ? 0f : inQuadrant.Average();
			}
			// Pushes the new means into the columns so the stored and displayed values follow the
			// map.
			UpdateColumns();
		}

		/// <summary>
		/// An extended reading is stored as its whole record in the first column.
		/// </summary>
		public override object GetRaw(int index)
		{
			// Every other column, and column 0 of a plain reading, stores its value the base
			// class's way.
			if (index != 0 || !ExtendedReading)
			{
				return base.GetRaw(index);
			}

			// The struct is copied into a pinned byte array of its marshalled size. Pinning stops
			// the array from moving while the native pointer is written through, and the finally
			// block frees the handle even if marshalling throws.
			var size = Marshal.SizeOf(typeof(SurfaceCleanlinessData));
			var bytes = new byte[size];
			var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			try
			{
				Marshal.StructureToPtr(_data, handle.AddrOfPinnedObject(), false);
			}
			finally
			{
				handle.Free();
			}
			return bytes;
		}

		public override void SetRaw(int index, ISQLiteValue data)
		{
			// Only a blob in column 0 is read as a map record. A number there, as a plain reading
			// stores it, goes to the base class.
			if (index != 0 || data.SQLiteType != SQLiteType.Blob)
			{
				base.SetRaw(index, data);
				return;
			}

			var bytes = data.ToBlob().ToArray();
			var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			try
			{
				_data = (SurfaceCleanlinessData)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(SurfaceCleanlinessData));
			}
			finally
			{
				handle.Free();
			}
			// Receiving a record marks the reading as extended and rewrites columns 0 to 4 from
			// it.
			ExtendedReading = true;
			UpdateColumns();
		}

		public PlotModel GetHeatMapPlotModel()
		{
			var model = NewMapModel();
			// Colours cover the measurements' own range on a 64-step palette.
			model.Axes.Add(new LinearColorAxis { Position = AxisPosition.Right, Palette = OxyPalettes.Jet(64) });
			model.Series.Add(NewMapSeries(m => m));
			return model;
		}

		public PlotModel GetPassFailPlotModel()
		{
			var model = NewMapModel();
			// A fixed 0 to 1 range on a two-colour palette draws 0 (fail) red and 1 (pass) green.
			// The colour scale is hidden.
			model.Axes.Add(new LinearColorAxis { Position = AxisPosition.None, Minimum = 0, Maximum = 1, Palette = new OxyPalette(OxyColors.Red, OxyColors.Green) });
			model.Series.Add(NewMapSeries(m => Passes(m) ? 1 : 0));
			return model;
		}

		/// <summary>
		/// How many measurements fall in each of ten equal bins between the lowest and the highest.
		/// </summary>
		public PlotModel GetHistogramPlotModel()
		{
			const int bins = 10;
			var units = Batch.GetColumn(0).GetUnits();
			var values = _data.Measurements.Select(m => (double)(float)m).ToArray();
			var min = values.Length == 0 ? 0 : values.Min();
			// There are ten equal bins across the range. The width never drops to zero, so
			// identical values all land in bin 0 instead of dividing by zero. An empty map uses
			// min 0 and width 1.
			var width = values.Length == 0 ? 1 : Math.Max((values.Max() - min) / bins, double.Epsilon);

			var categories = new CategoryAxis { Position = AxisPosition.Bottom };
			var series = new ColumnSeries { FillColor = OxyColor.FromRgb(243, 120, 36) };
			for (var bin = 0; bin < bins; bin++)
			{
				// Each label shows the lower edge of its bin.
				categories.Labels.Add(units.ToDisplayString(min + bin * width));
				// The bin index is clamped so the maximum itself, which would fall in bin 10,
				// counts in the last bin: with min 2, max 12 and width 1, the value 12 gives 10
				// and is counted in bin 9.
				series.Items.Add(new ColumnItem(values.Count(v => Math.Min((int)((v - min) / width), bins - 1) == bin)));
			}

			var model = new PlotModel();
			model.Axes.Add(categories);
			model.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = 0, MinimumPadding = 0 });
			model.Series.Add(series);
			return model;
		}

		private bool Passes(double measurement)
		{
			// Judged against column 0's limits. Any status other than above or below specification
			// counts as a pass.
			return Batch.OutsideLimitForHighlight(0, measurement) != LimitStatus.AboveSpecification
				&& Batch.OutsideLimitForHighlight(0, measurement) != LimitStatus.BelowSpecification;
		}

		private int QuadrantOf(int index)
		{
			// A row is in the top half when its number is below MapRows / 2 in integer division.
			// With 3 rows only row 0 is top, and the middle row goes to the bottom quadrants.
			// Columns 0 to 6 are left.
			var top = index / MapColumns < MapRows / 2;
			var left = index % MapColumns < MapColumns / 2;
			return top ? (left ? 0 : 1) : (left ? 2 : 3);
		}

		private void UpdateColumns()
		{
			this[0] = _data.Conductivity;
			// Quadrant columns are written only as far as the batch has columns, so a batch with
			// fewer than five columns keeps only what fits.
			for (var quadrant = 0; quadrant < 4 && quadrant + 1 < Batch.ColumnCount; quadrant++)
			{
				this[quadrant + 1] = _data.Quadrant[quadrant];
			}
		}

		private PlotModel NewMapModel()
		{
			var model = new PlotModel();
			model.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, IsAxisVisible = false });
			// The vertical axis runs top to bottom, so map row 0 appears at the top.
			model.Axes.Add(new LinearAxis { Position = AxisPosition.Left, IsAxisVisible = false, StartPosition = 1, EndPosition = 0 });
			return model;
		}

		private HeatMapSeries NewMapSeries(Func<double, double> value)
		{
			var data = new double[MapColumns, MapRows];
			for (var x = 0; x < MapColumns; x++)
			{
				for (var y = 0; y < MapRows; y++)
				{
					// Row-major index into the map. Grid cells past the last measurement are set
					// to NaN rather than to a value.
					var index = y * MapColumns + x;
					data[x, y] = index < _data.Measurements.Length ? value((float)_data.Measurements[index]) : double.NaN;
				}
			}
			// Interpolation is off, so each measurement shows as its own block.
			return new HeatMapSeries { X0 = 0, X1 = MapColumns - 1, Y0 = 0, Y1 = MapRows - 1, Data = data, Interpolate = false };
		}
	}

	/// <summary>
	/// The readings of a surface cleanliness batch, with each extended reading's map beside it.
	/// </summary>
	public class SurfaceCleanlinessBatchReadingsReport : BatchReport<SurfaceCleanlinessBatch>
	{
		private const int RowsPerPage = 7;
		private readonly int _reportColumns;
		private readonly int[] _visibleColumns;

		/// <summary>
		/// A null visibleColumns shows every visible column.
		/// </summary>
		public SurfaceCleanlinessBatchReadingsReport(BatchReportConfig config, Batch batch, IBatchStatistics statistics, int reportColumns, int[] visibleColumns)
			: base(config, batch, statistics)
		{
			_reportColumns = reportColumns;
			_visibleColumns = visibleColumns;
		}

		public override void GenerateReport()
		{
			NewPage();
			AddHeader();

			// The item fills the page inside a margin of 10 at each side, starting 30 down and
			// leaving 30 at the bottom.
			var readings = new ReportItemSurfaceCleanlinessReadings(CurrentPage)
			{
				BatchIndex = 0,
				HorizontalAnchor = HorizontalAnchors.Stretch,
				X = 10.0f,
				Y = 30.0f,
				Width = CurrentPage.Size.Width - 20.0f,
				Height = CurrentPage.Size.Height - 60.0f,
				Rows = RowsPerPage,
				Columns = _reportColumns,
				ShowDateTime = true
			};
			if (_visibleColumns == null)
				readings.SelectAllVisibleColumns();
			else
				readings.SelectColumns(_visibleColumns);

			ExpandReport();
		}
	}
}
