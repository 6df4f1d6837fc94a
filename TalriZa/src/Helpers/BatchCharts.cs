/*
 * Builds OxyPlot models for a batch on demand. Each Get call makes a new PlotModel from the
 * batch's included readings as they are at that moment, so callers set VisibleIndividualsColumns,
 * HistogramColumn and SeriesColors first and call again to redraw. NaN readings are skipped.
 * Readings and limits both pass through the column's display conversion. The histogram also marks
 * the mean when the statistics object has data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using TalriZa.Model;

namespace TalriZa.Portable.Helpers
{
	/// <summary>
	/// The individuals chart (each included reading of the chosen columns in turn, with the limits)
	/// and the histogram (how many readings of one column fall in each bin) of a batch, in the
	/// columns' display units.
	/// </summary>
	public class BatchCharts
	{
		private const int HistogramBins = 10;

		private readonly Batch _batch;
		private readonly IBatchStatistics _statistics;

		public BatchCharts(Batch batch, IBatchStatistics statistics)
		{
			_batch = batch;
			_statistics = statistics;
			VisibleIndividualsColumns = new bool[batch.ColumnCount];
			foreach (var column in batch.GetVisibleColumnIndexesForLimitsStatisticsCharts())
			{
				VisibleIndividualsColumns[column] = true;
			}
			// FirstOrDefault gives 0, not -1, when no column is visible.
			HistogramColumn = batch.GetVisibleColumnIndexesForLimitsStatisticsCharts().FirstOrDefault();
		}

		/// <summary>
		/// Which columns the individuals chart draws, by column index.
		/// </summary>
		public bool[] VisibleIndividualsColumns { get; }

		/// <summary>
		/// The column of the histogram; -1 takes the first visible column.
		/// </summary>
		public int HistogramColumn { get; set; }

		/// <summary>
		/// The line colours, one per drawn column in order; the default colours when unset.
		/// </summary>
		public List<OxyColor> SeriesColors { get; set; }

		public static List<OxyColor> GetDefaultColors()
		{
			return new List<OxyColor>
			{
				OxyColor.FromRgb(243, 120, 36),
				OxyColor.FromRgb(31, 119, 180),
				OxyColor.FromRgb(44, 160, 44),
				OxyColor.FromRgb(214, 39, 40),
				OxyColor.FromRgb(148, 103, 189),
				OxyColor.FromRgb(140, 86, 75),
				OxyColor.FromRgb(227, 119, 194),
				OxyColor.FromRgb(127, 127, 127),
			};
		}

		public PlotModel GetIndividualsPlotModel()
		{
			var model = NewModel();
			model.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Minimum = 0, MinimumMajorStep = 1, Title = AppResources.ReadingNumber });
			var valueAxis = new LinearAxis { Position = AxisPosition.Left };
			model.Axes.Add(valueAxis);

			// Colours advance only for drawn columns and wrap around: with the eight defaults, the
			// ninth drawn column reuses the first colour (8 % 8 = 0).
			var colors = SeriesColors ?? GetDefaultColors();
			var colorIndex = 0;
			for (var column = 0; column < VisibleIndividualsColumns.Length; column++)
			{
				if (!VisibleIndividualsColumns[column])
				{
					continue;
				}

				var units = _batch.GetColumn(column).GetUnits();
				// The value axis has a single title, so each drawn column overwrites it and the
				// last drawn column's unit name is the one shown.
				valueAxis.Title = units.DisplayUnit.ChartAxisName;
				var series = new LineSeries { Color = colors[colorIndex++ % colors.Count], MarkerType = MarkerType.Circle, MarkerSize = 2 };
				for (var i = 0; i < _batch.IncludedCount; i++)
				{
					var value = _batch.GetIncludedReading(i)[column];
					if (!double.IsNaN(value))
					{
						// X is the 1-based position among included readings; a NaN reading leaves
						// its number out, and the line joins its neighbours.
						series.Points.Add(new DataPoint(i + 1, units.ToDisplayValue(value)));
					}
				}
				model.Series.Add(series);
				AddLimitLines(model, column, units, LineAnnotationType.Horizontal);
			}
			return model;
		}

		public PlotModel GetHistogramPlotModel()
		{
			var model = NewModel();
			var column = HistogramColumn >= 0 ? HistogramColumn : _batch.GetVisibleColumnIndexesForLimitsStatisticsCharts().FirstOrDefault();
			var units = _batch.GetColumn(column).GetUnits();
			var statistics = _statistics.GetBatchColumnStatistics(column);

			var values = new List<double>();
			for (var i = 0; i < _batch.IncludedCount; i++)
			{
				var value = _batch.GetIncludedReading(i)[column];
				if (!double.IsNaN(value))
				{
					values.Add(units.ToDisplayValue(value));
				}
			}

			// With no values the range falls back to 0 to 1, giving bins 0.1 wide; when every
			// value is equal, a width of 1 puts them all in bin 0.
			var min = values.Count == 0 ? 0 : values.Min();
			var max = values.Count == 0 ? 1 : values.Max();
			var width = max > min ? (max - min) / HistogramBins : 1;
			var series = new RectangleBarSeries { FillColor = (SeriesColors ?? GetDefaultColors())[0], StrokeThickness = 0.5 };
			for (var bin = 0; bin < HistogramBins; bin++)
			{
				// Bins are counted from the left edge, and the maximum would land one past the
				// end, so it is clamped into the last bin: with min 2 and max 12, width is 1 and
				// 12 gives (12-2)/1 = 10, which is counted in bin 9.
				var count = values.Count(v => Math.Min((int)((v - min) / width), HistogramBins - 1) == bin);
				series.Items.Add(new RectangleBarItem(min + bin * width, 0, min + (bin + 1) * width, count));
			}

			model.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Title = units.DisplayUnit.ChartAxisName });
			model.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = 0, MinimumPadding = 0, MinimumMajorStep = 1, Title = AppResources.ReadingCount });
			model.Series.Add(series);
			// The mean comes from the statistics object, not from the values drawn here, and is
			// drawn only when that object reports data.
			if (statistics.HasData)
			{
				model.Annotations.Add(new LineAnnotation { Type = LineAnnotationType.Vertical, X = units.ToDisplayValue(statistics.Mean), Text = AppResources.Mean, Color = OxyColors.Black });
			}
			AddLimitLines(model, column, units, LineAnnotationType.Vertical);
			return model;
		}

		private static PlotModel NewModel()
		{
			return new PlotModel
			{
				PlotAreaBorderColor = OxyColor.FromRgb(128, 128, 128),
				PlotAreaBackground = OxyColor.FromRgb(255, 243, 225)
			};
		}

		private void AddLimitLines(PlotModel model, int column, BaseUnits units, LineAnnotationType type)
		{
			foreach (var limit in new[] { "HighLimit", "Nominal", "LowLimit" })
			{
				if (!_batch.GetLimitEnabled(column, limit))
				{
					continue;
				}
				// Limits go through the same display conversion as the readings, so each line sits
				// on the chart's scale. X and Y are both set because the annotation type decides
				// which one is used.
				var value = units.ToDisplayValue(_batch.GetLimitValue(column, limit));
				model.Annotations.Add(new LineAnnotation
				{
					Type = type,
					X = value,
					Y = value,
					Text = limit == "Nominal" ? AppResources.Nominal : limit == "HighLimit" ? AppResources.HighLimit : AppResources.LowLimit,
					Color = limit == "Nominal" ? OxyColors.Green : OxyColors.Red,
					LineStyle = LineStyle.Dash
				});
			}
		}
	}
}
