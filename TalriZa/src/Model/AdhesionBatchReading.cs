/*
 * Holds one adhesion reading as a fixed-layout binary record, its plot samples and an optional
 * image, and shows the reading as text and as a chart. SetRaw unpacks a database blob into these
 * three parts, and GetRaw packs them back in the same order. The record's Pressure is copied into
 * the base class's column 0 by UpdateBaseValue, which runs after Pressure, ReadingResult or raw
 * data change. The dolly-pop bit in ReadingResult decides whether values get a ">" prefix, and
 * StoreEnteredValue sets that bit from typed input. Static helpers turn layer enum values into
 * codes, names and a failure-attribute string.
 */
using TalriZa.Extensions;
using TalriZa.Portable;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SQLitePCL.pretty;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace TalriZa.Model {
	public class AdhesionBatchReading : BatchReading<AdhesionBatch> {
		/// <summary>
		/// Bit flags within ReadingResult; of these, only the dolly-pop flag is read or changed in
		/// this class.
		/// </summary>
		public const ushort ReadingStatusAddedToBatchFlag = 0x20;
		public const ushort ReadingStatusAddedToStatsFlag = 0x10;
		public const ushort ReadingStatusCalSetPoint = 0x1000;
		public const ushort ReadingStatusCompleteFlag = 0x1;
		public const ushort ReadingStatusDollyPopFlag = 0x2;
		public const ushort ReadingStatusLimitReachedFlag = 0x4;
		public const ushort ReadingStatusNone = 0x0;
		public const ushort ReadingStatusPCReadFlag = 0x100;

		/// <summary>
		/// Holds the marshalled header record (Data), the plot samples and the image bytes; every
		/// reading property below reads or writes through it.
		/// </summary>
		private AdhesionDataWithValues _adhesionData;

		public AdhesionBatchReading (AdhesionBatch batch, int columnCount, BatchReadingFlags flags, int modified) : base (batch, columnCount, flags, modified) {
		}

		public AdhesionBatch AdhesionBatch { get { return Batch; } }

		/// <summary>
		/// Layer 0's percentage is stored in tens in the low nibble of FailurePercent: a byte of
		/// 0x37 gives 7 * 10 = 70 here and 3 * 10 = 30 for layer 1. The setter truncates to tens
		/// and keeps 4 bits, so 75 stores 7 and 170 stores 17 &amp; 0xF = 1.
		/// </summary>
		public byte Layer0FailurePercent {
			get {
				return (byte)((_adhesionData.Data.FailurePercent & 0xF) * 10);
			}
			set {
				// Clear only the low nibble so that layer 1's value in the high nibble survives.
				_adhesionData.Data.FailurePercent &= 0xF0;
				_adhesionData.Data.FailurePercent |= (byte)(((value / 10) & 0xF));
			}
		}

		public AdhesionLayerType Layer0Type { get { return GetLayer0Type (_adhesionData.Data.Layer0); } }
		public AdhesionLayerType Layer1Type { get { return GetLayer1Type (_adhesionData.Data.Layer1); } }

		public AdhesionBatchLayer0 Layer0 {
			get {
				return _adhesionData.Data.Layer0;
			}
			set {
				_adhesionData.Data.Layer0 = value;
			}
		}

		public AdhesionBatchLayer1 Layer1 {
			get {
				return _adhesionData.Data.Layer1;
			}
			set {
				_adhesionData.Data.Layer1 = value;
			}
		}

		/// <summary>
		/// The raw byte with both nibbles, for code that copies both percentages at once.
		/// </summary>
		public byte CombinedFailurePercent {
			get { return _adhesionData.Data.FailurePercent; }
			set { _adhesionData.Data.FailurePercent = value; }
		}

		/// <summary>
		/// Failure attributes only apply to a popped reading; otherwise the not-failed resource
		/// text is returned.
		/// </summary>
		public string AttributeString { get {
				if (IsPopped) {
					return MakeAttributeString (_adhesionData.Data.Layer0, _adhesionData.Data.Layer1, AdhesionBatch.Layers, Layer0FailurePercent, Layer1FailurePercent);
				} else {
					return AppResources.DidNotFail;
				}
			} }

		/// <summary>
		/// Layer 1 uses the high nibble, so setting 40 stores (4 &amp; 0xF) &lt;&lt; 4 = 0x40.
		/// </summary>
		public byte Layer1FailurePercent {
			get {
				return (byte)(((_adhesionData.Data.FailurePercent & 0xF0) >> 4) * 10);
			}
			set {
				// Clear only the high nibble so that layer 0's value survives.
				_adhesionData.Data.FailurePercent &= 0xF;
				_adhesionData.Data.FailurePercent |= (byte)(((value / 10) & 0xF) << 4);
			}
		}

		/// <summary>
		/// Stored scaled by 100 in a ushort, and the cast truncates, so setting 12.345 stores 1234
		/// and reads back 12.34.
		/// </summary>
		public double Duration { get { return _adhesionData.Data.Duration / 100d; } set { _adhesionData.Data.Duration = (ushort)(value * 100d); } }
		public bool IsPopped {
			get {
				return (_adhesionData.Data.ReadingResult & ReadingStatusDollyPopFlag) == ReadingStatusDollyPopFlag;
			}
			set {
				if (value) {
					_adhesionData.Data.ReadingResult |= ReadingStatusDollyPopFlag;
				} else {
					// unchecked is required because ~ on a ushort gives a negative int (~2 is -3);
					// casting it back gives 0xFFFD, which clears only the pop bit.
					_adhesionData.Data.ReadingResult &= unchecked((ushort)(~ReadingStatusDollyPopFlag));
				}
			}
		}
		public int NumberOfPoints { get { return _adhesionData.Data.PlotCount; } }
		/// <summary>
		/// The getter reads base column 0. The setter writes both column 0 and the record, then
		/// UpdateBaseValue reloads column 0 from the record's float, so column 0 ends up holding
		/// the float-rounded value.
		/// </summary>
		public double Pressure {
			get {
				return this [0];
			}
			set {
				this [0] = value;
				_adhesionData.Data.Pressure = (float)value;
				UpdateBaseValue ();
			}
		}

		/// <summary>
		/// The value the pull targets: the dolly's maximum pressure when PullToMax is set,
		/// otherwise column 0's low limit.
		/// </summary>
		public double PullToValue { get { return AdhesionBatch.PullToMax ? AdhesionBatch.MaxPressureForDollySize (AdhesionBatch.DollySize) : AdhesionBatch.GetLimitValue (0, "LowLimit"); } }
		public AdhesionBatchReadingRate ReadingRate {
			get {
				return _adhesionData.Data.ReadingRate;
			}
			set {
				_adhesionData.Data.ReadingRate = value;
			}
		}
		/// <summary>
		/// Horizontal spacing between successive plot samples in GetPullChartModel, the reciprocal
		/// of the rate (Five gives 0.2); unlisted rates fall back to 1.0.
		/// </summary>
		public double ReadingRateStep {
			get {
				switch (ReadingRate) {
				case AdhesionBatchReadingRate.One: return 1.0;
				case AdhesionBatchReadingRate.Two: return 0.5;
				case AdhesionBatchReadingRate.Five: return 0.2;
				case AdhesionBatchReadingRate.Ten: return 0.1;
				case AdhesionBatchReadingRate.Twenty: return 0.05;
				default: return 1.0;
				}
			}
		}
		public ushort ReadingResult {
			get {
				return _adhesionData.Data.ReadingResult;
			}
			set {
				// Changing the result bits goes through UpdateBaseValue, as the Pressure setter
				// does.
				_adhesionData.Data.ReadingResult = value;
				UpdateBaseValue ();
			}
		}

		/// <summary>
		/// None yields just its code, the empty string; any other layer yields "code (name)", such
		/// as "A/B (" followed by the localized name and ")".
		/// </summary>
		public static string CodeAndNameAdhesiveLayer (AdhesionBatchAdhesiveLayer layer, AdhesionBatchLayers layers) {
			if (layer == AdhesionBatchAdhesiveLayer.None) {
				return CodeForAdhesiveLayer (layer, layers);
			} else {
				return $"{CodeForAdhesiveLayer (layer, layers)} ({NameForAdhesiveLayer (layer, layers)})";
			}
		}
		public static string CodeAndNameForCohesiveLayer (AdhesionBatchCohesiveLayer layer) {
			if (layer == AdhesionBatchCohesiveLayer.None) {
				return CodeForCohesiveLayer (layer);
			} else {
				return $"{CodeForCohesiveLayer (layer)} ({NameForCohesiveLayer (layer)})";
			}
		}
		/// <summary>
		/// Y depends on how many layers the batch has: it is paired with the letter after the last
		/// layer, so Two gives "C/Y". Values outside the listed ones throw.
		/// </summary>
		public static string CodeForAdhesiveLayer (AdhesionBatchAdhesiveLayer layer, AdhesionBatchLayers layers) {
			switch (layer) {
			case AdhesionBatchAdhesiveLayer.None: return "";
			case AdhesionBatchAdhesiveLayer.AB: return "A/B";
			case AdhesionBatchAdhesiveLayer.BC: return "B/C";
			case AdhesionBatchAdhesiveLayer.CD: return "C/D";
			case AdhesionBatchAdhesiveLayer.DE: return "D/E";
			case AdhesionBatchAdhesiveLayer.EF: return "E/F";
			case AdhesionBatchAdhesiveLayer.Y:
				switch (layers) {
				case AdhesionBatchLayers.Zero: return "A/Y";
				case AdhesionBatchLayers.One: return "B/Y";
				case AdhesionBatchLayers.Two: return "C/Y";
				case AdhesionBatchLayers.Three: return "D/Y";
				case AdhesionBatchLayers.Four: return "E/Y";
				case AdhesionBatchLayers.Five: return "F/Y";
				default: throw new Exception ("Invalid batch layer");
				}
			case AdhesionBatchAdhesiveLayer.YZ: return "Y/Z";
			default: throw new Exception ("Invalid adhesive layer");
			}
		}
		public static string CodeForCohesiveLayer (AdhesionBatchCohesiveLayer layer) {
			switch (layer) {
			case AdhesionBatchCohesiveLayer.None: return "";
			case AdhesionBatchCohesiveLayer.A: return "A";
			case AdhesionBatchCohesiveLayer.B: return "B";
			case AdhesionBatchCohesiveLayer.C: return "C";
			case AdhesionBatchCohesiveLayer.D: return "D";
			case AdhesionBatchCohesiveLayer.E: return "E";
			case AdhesionBatchCohesiveLayer.F: return "F";
			case AdhesionBatchCohesiveLayer.Y: return "Y";
			default: throw new Exception ("Invalid cohesive layer");
			}
		}
		/// <summary>
		/// Layer0 values below 8 are adhesive codes used directly, and values from 8 up are
		/// cohesive codes offset by 8; Layer1 is the reverse. For example, a Layer0 value of 9 maps
		/// to cohesive value 1, and a Layer1 value of 9 maps to adhesive value 1.
		/// </summary>
		public static AdhesionBatchCohesiveLayer GetCohesiveFromLayer0 (AdhesionBatchLayer0 layer0) { return (AdhesionBatchCohesiveLayer)(layer0 - 8); }
		public static AdhesionBatchAdhesiveLayer GetAdhesiveFromLayer0 (AdhesionBatchLayer0 layer0) { return (AdhesionBatchAdhesiveLayer)(layer0); }
		public static AdhesionBatchAdhesiveLayer GetAdhesiveFromLayer1 (AdhesionBatchLayer1 layer1) { return (AdhesionBatchAdhesiveLayer)(layer1 - 8); }
		public static AdhesionBatchCohesiveLayer GetCohesiveFromLayer1 (AdhesionBatchLayer1 layer1) { return (AdhesionBatchCohesiveLayer)(layer1); }
		/// <summary>
		/// Uses the same threshold of 8 as the converters above, so a value's type and its
		/// conversion agree.
		/// </summary>
		public static AdhesionLayerType GetLayer0Type (AdhesionBatchLayer0 layer0) {
			if (layer0 < (AdhesionBatchLayer0)8) {
				return AdhesionLayerType.Adhesive;
			} else {
				return AdhesionLayerType.Cohesive;
			}
		}
		public static AdhesionLayerType GetLayer1Type (AdhesionBatchLayer1 layer1) {
			if (layer1 < (AdhesionBatchLayer1)8) {
				return AdhesionLayerType.Cohesive;
			} else {
				return AdhesionLayerType.Adhesive;
			}
		}
		/// <summary>
		/// Returns NoneSet when both layers are one of the None values. Otherwise it appends
		/// "percent% code" for each layer whose converted value is not None, layer 0 first,
		/// separated by a space. With layer 0 at 70% and adhesive A/B, and layer 1 at 30% and
		/// cohesive B, the result is "70% A/B 30% B".
		/// </summary>
		public static string MakeAttributeString (AdhesionBatchLayer0 layer0, AdhesionBatchLayer1 layer1, AdhesionBatchLayers layers, int layer0Percent, int layer1Percent) {
			var attrString = "";
			if (layer0 == AdhesionBatchLayer0.AdhesiveNone || layer0 == AdhesionBatchLayer0.CohesiveNone) {
				if (layer1 == AdhesionBatchLayer1.AdhesiveNone || layer1 == AdhesionBatchLayer1.CohesiveNone) {
					attrString = AppResources.NoneSet;
					// Jumps past both switches so that the NoneSet text is returned unchanged.
					goto CloseFunc;
				}
			}

			switch (GetLayer0Type (layer0)) {
			case AdhesionLayerType.Adhesive:
				if (GetAdhesiveFromLayer0 (layer0) != AdhesionBatchAdhesiveLayer.None) {
					if (attrString.Length > 0)
						attrString += " ";
					attrString += $"{layer0Percent}% ";
					attrString += CodeForAdhesiveLayer (GetAdhesiveFromLayer0 (layer0), layers);
				}
				break;
			case AdhesionLayerType.Cohesive:
				if (GetCohesiveFromLayer0 (layer0) != AdhesionBatchCohesiveLayer.None) {
					if (attrString.Length > 0)
						attrString += " ";
					attrString += $"{layer0Percent}% ";
					attrString += CodeForCohesiveLayer (GetCohesiveFromLayer0 (layer0));
				}
				break;
			}
			switch (GetLayer1Type (layer1)) {
			case AdhesionLayerType.Adhesive:
				if (GetAdhesiveFromLayer1 (layer1) != AdhesionBatchAdhesiveLayer.None) {
					// Separates layer 1's part from layer 0's when layer 0 added text.
					if (attrString.Length > 0)
						attrString += " ";
					attrString += $"{layer1Percent}% ";
					attrString += CodeForAdhesiveLayer (GetAdhesiveFromLayer1 (layer1), layers);
				}
				break;
			case AdhesionLayerType.Cohesive:
				if (GetCohesiveFromLayer1 (layer1) != AdhesionBatchCohesiveLayer.None) {
					if (attrString.Length > 0)
						attrString += " ";
					attrString += $"{layer1Percent}% ";
					attrString += CodeForCohesiveLayer (GetCohesiveFromLayer1 (layer1));
				}
				break;
			}
			CloseFunc:
			return attrString;
		}
		public static string NameForAdhesionLayerType (AdhesionLayerType layerType) {
			switch (layerType) {
			case AdhesionLayerType.None: return AppResources.None;
			case AdhesionLayerType.Adhesive: return AppResources.Adhesive;
			case AdhesionLayerType.Cohesive: return AppResources.Cohesive;
			default: throw new Exception ("Invalid layer type");
			}
		}
		/// <summary>
		/// Follows the same cases as CodeForAdhesiveLayer, including Y depending on the layer
		/// count, and throws on the same unlisted values.
		/// </summary>
		public static string NameForAdhesiveLayer (AdhesionBatchAdhesiveLayer layer, AdhesionBatchLayers layers) {
			switch (layer) {
			case AdhesionBatchAdhesiveLayer.None: return "";
			case AdhesionBatchAdhesiveLayer.AB: return AppResources.SubstrateLayer1;
			case AdhesionBatchAdhesiveLayer.BC: return AppResources.Layer1Layer2;
			case AdhesionBatchAdhesiveLayer.CD: return AppResources.Layer2Layer3;
			case AdhesionBatchAdhesiveLayer.DE: return AppResources.Layer3Layer4;
			case AdhesionBatchAdhesiveLayer.EF: return AppResources.Layer4Layer5;
			case AdhesionBatchAdhesiveLayer.Y:
				switch (layers) {
				case AdhesionBatchLayers.Zero: return AppResources.SubstrateGlue;
				case AdhesionBatchLayers.One: return AppResources.Layer1Glue;
				case AdhesionBatchLayers.Two: return AppResources.Layer2Glue;
				case AdhesionBatchLayers.Three: return AppResources.Layer3Glue;
				case AdhesionBatchLayers.Four: return AppResources.Layer4Glue;
				case AdhesionBatchLayers.Five: return AppResources.Layer5Glue;
				default: throw new Exception ("Invalid batch layer");
				}
			case AdhesionBatchAdhesiveLayer.YZ: return AppResources.GlueDolly;
			default: throw new Exception ("Invalid adhesive layer");
			}
		}
		/// <summary>
		/// Follows the same cases as CodeForCohesiveLayer, giving localized names instead of
		/// letters.
		/// </summary>
		public static string NameForCohesiveLayer (AdhesionBatchCohesiveLayer layer) {
			switch (layer) {
			case AdhesionBatchCohesiveLayer.None: return "";
			case AdhesionBatchCohesiveLayer.A: return AppResources.Substrate;
			case AdhesionBatchCohesiveLayer.B: return AppResources.Layer1;
			case AdhesionBatchCohesiveLayer.C: return AppResources.Layer2;
			case AdhesionBatchCohesiveLayer.D: return AppResources.Layer3;
			case AdhesionBatchCohesiveLayer.E: return AppResources.Layer4;
			case AdhesionBatchCohesiveLayer.F: return AppResources.Layer5;
			case AdhesionBatchCohesiveLayer.Y: return AppResources.Glue;
			default: throw new Exception ("Invalid cohesive layer");
			}
		}
		/// <summary>
		/// Checks ImageSize rather than the array, so a zero size returns null even if ImageData
		/// holds bytes.
		/// </summary>
		public byte[] GetImage () {
			if (_adhesionData.Data.ImageSize > 0) {
				return _adhesionData.ImageData;
			} else {
				return null;
			}
		}
		/// <summary>
		/// The index is not checked here; an index outside PlotData throws from the array access.
		/// </summary>
		public double GetPlotPoint (int index) {
			return (float)_adhesionData.PlotData [index];
		}
		/// <summary>
		/// The index is ignored. The layout is the header struct, then PlotCount 4-byte floats,
		/// then ImageSize image bytes, which matches the offsets SetRaw reads. For example, 100
		/// points and a 2000-byte image give the header size + 400 + 2000 bytes.
		/// </summary>
		public override object GetRaw (int index) {
			var headerSize = Marshal.SizeOf (typeof (AdhesionData));
			var data = new byte [headerSize + _adhesionData.Data.PlotCount * 4 + _adhesionData.Data.ImageSize];
			// Pinning gives StructureToPtr and Marshal.Copy a fixed address inside the managed
			// array; the handle is freed before the array is returned.
			var pinnedData = System.Runtime.InteropServices.GCHandle.Alloc (data, System.Runtime.InteropServices.GCHandleType.Pinned);
			var pinnedPtr = pinnedData.AddrOfPinnedObject ();
			Marshal.StructureToPtr (_adhesionData.Data, pinnedPtr, false);
			if (_adhesionData.Data.PlotCount > 0) {
				// Copies PlotCount floats, so PlotData must hold at least that many entries.
				Marshal.Copy (_adhesionData.PlotData.Select (x => (float)x).ToArray (), 0, pinnedPtr + headerSize, _adhesionData.Data.PlotCount);
			}
			if (_adhesionData.Data.ImageSize > 0) {
				Marshal.Copy (_adhesionData.ImageData, 0, pinnedPtr + headerSize + _adhesionData.Data.PlotCount * 4, (int)_adhesionData.Data.ImageSize);
			}
			pinnedData.Free ();
			return data;
		}

		/// <summary>
		/// Builds a line chart of the display-unit value over time. It starts with a point at the
		/// dolly offset, then adds each sample, then a final point at (Duration, Pressure) when
		/// popped. The x range covers the data and extends to either an estimated full-test time or
		/// 110% of Duration.
		/// </summary>
		public PlotModel GetPullChartModel (bool scaleToCalculatedDuration = false) {
			var model = new PlotModel {
				PlotAreaBorderColor = OxyColor.FromRgb (128, 128, 128),
				PlotAreaBackground = OxyColor.FromRgb (255, 243, 225)
			};
			var mainUnit = Batch.GetColumn (0).GetUnits ();
			var bottomAxis = new LinearAxis {
				Position = AxisPosition.Bottom,
				Title = AppResources.Seconds,
				TitleFontSize = 8,
				FontSize = 8,
				AxislineColor = OxyColor.FromRgb (128, 128, 128),
				TicklineColor = OxyColor.FromRgb (128, 128, 128),
				IsZoomEnabled = true,
				IsPanEnabled = true,
				MinimumMajorStep = 1.0,
				MinimumMinorStep = 0.5,
				LabelFormatter = x => $"{x:0}",
				ClipTitle = false
			};
			model.Axes.Add (bottomAxis);
			var leftAxis = new LinearAxis {
				Position = AxisPosition.Left,
				AxislineStyle = LineStyle.Solid,
				Title = mainUnit.DisplayUnit.ShortName,
				Key = mainUnit.DisplayUnit.ShortName,
				TitleFontSize = 8,
				FontSize = 8,
				AxislineColor = OxyColor.FromRgb (128, 128, 128),
				TicklineColor = OxyColor.FromRgb (128, 128, 128),
				AxisTitleDistance = 6,
				IsZoomEnabled = true,
				IsPanEnabled = true,
				ClipTitle = false
			};
			model.Axes.Add (leftAxis);
			var series = new LineSeries {
				Color = OxyColor.FromRgb (32, 74, 135)
			};
			var yMax = 0d;
			// yMin starts at the offset so the axis includes it even when the data lies above it.
			var yMin = mainUnit.ToDisplayValue (AdhesionBatch.OffsetForDollySize (Batch.DollySize));
			// A small positive start keeps xMax above xMin = 0 when there are no points and
			// Duration is 0.
			var xMax = (double)0.001f;
			var xMin = 0d;
			if (NumberOfPoints > 0) {
				// The first point's x is the offset divided by TargetRate and its y is the offset.
				series.Points.Add (new DataPoint (AdhesionBatch.OffsetForDollySize (Batch.DollySize) / Batch.TargetRate, mainUnit.ToDisplayValue (AdhesionBatch.OffsetForDollySize (AdhesionBatch.DollySize))));
				// The first sample's x is its value divided by TargetRate, and each later sample
				// adds ReadingRateStep: a first sample of 2.0 with TargetRate 1 and step 0.2 gives
				// x = 2.0, 2.2, 2.4 and so on.
				var xVal = GetPlotPoint (0) / Batch.TargetRate;
				for (int i = 0; i < NumberOfPoints; i++) {
					series.Points.Add (new DataPoint (xVal, mainUnit.ToDisplayValue (GetPlotPoint (i))));
					xVal += ReadingRateStep;
				}
				if (IsPopped) {
					series.Points.Add (new DataPoint (Duration, mainUnit.ToDisplayValue (Pressure)));
				}
				yMin = Math.Min (yMin, series.Points.Min (x => x.Y));
				yMax = Math.Max (yMax, series.Points.Max (x => x.Y));
				xMin = series.Points.Min (x => x.X);
				xMax = series.Points.Max (x => x.X);
			}
			if (scaleToCalculatedDuration) {
				// Estimated time: maxPressure / TargetRate + HoldTime + maxPressure /
				// FactorForDollySize, plus 25%. For example, maxPressure 10, rate 1, hold 2 and
				// factor 5 give (10 + 2 + 2) * 1.25 = 17.5.
				var maxPressure = PullToValue - AdhesionBatch.OffsetForDollySize (AdhesionBatch.DollySize);
				xMax = Math.Max (xMax, ((maxPressure / AdhesionBatch.TargetRate) + AdhesionBatch.HoldTime + (maxPressure / AdhesionBatch.FactorForDollySize (AdhesionBatch.DollySize))) * 1.25);
			} else {
				xMax = Math.Max (xMax, Duration * 1.1);
			}

			bottomAxis.Minimum = xMin;
			bottomAxis.Maximum = xMax;
			// Setting the absolute limits equal to the range keeps zooming and panning inside the
			// data.
			bottomAxis.AbsoluteMinimum = xMin;
			bottomAxis.AbsoluteMaximum = xMax;
			model.Series.Add (series);
			// A low limit, when enabled, is drawn as a horizontal line and included in the y
			// range. Otherwise, when scaling to the estimated duration, the dolly's maximum
			// pressure is included.
			if (Batch.GetLimitEnabled (0, "LowLimit")) {
				var limit = mainUnit.ToDisplayValue (Batch.GetLimitValue (0, "LowLimit"));
				model.Annotations.Add (new OxyPlot.Annotations.LineAnnotation {
					Type = OxyPlot.Annotations.LineAnnotationType.Horizontal,
					Y = limit,
					Text = AppResources.Limit
				});
				yMax = Math.Max (yMax, limit);
			} else if (scaleToCalculatedDuration) {
				yMax = Math.Max (yMax, mainUnit.ToDisplayValue (AdhesionBatch.MaxPressureForDollySize (Batch.DollySize)));
			}
			// Only the actual-duration view marks Duration with a vertical line labelled to two
			// decimals.
			if (!scaleToCalculatedDuration) {
				model.Annotations.Add (new OxyPlot.Annotations.LineAnnotation {
					Type = OxyPlot.Annotations.LineAnnotationType.Vertical,
					X = Duration,
					TextLinePosition = 0.1,
					Text = string.Format (AppResources.XSeconds, Duration.ToString ("F2"))
				});
			}
			// The y range is fixed, with 10% headroom, only when yMax is positive; otherwise the
			// left axis keeps OxyPlot's automatic scaling.
			if (yMax > 0.0d) {
				yMax *= 1.1d;
				leftAxis.Minimum = yMin;
				leftAxis.Maximum = yMax;
				leftAxis.AbsoluteMinimum = yMin;
				leftAxis.AbsoluteMaximum = yMax;
			}
			return model;
		}

		/// <summary>
		/// Keeps ImageSize in step with the array; null sets it to 0, so GetImage and GetRaw skip
		/// the image.
		/// </summary>
		public void SetImage (byte[] image) {
			if (image != null) {
				_adhesionData.Data.ImageSize = (uint)image.Length;
			} else {
				_adhesionData.Data.ImageSize = 0;
			}
			_adhesionData.ImageData = image;
		}
		/// <summary>
		/// Replaces the samples and PlotCount together, because GetRaw sizes its buffer from
		/// PlotCount.
		/// </summary>
		public void SetPlotPoints (float[] data) {
			_adhesionData.PlotData = new SafeMarshalFloat[data.Length];
			for (int i = 0; i < data.Length; i++) {
				_adhesionData.PlotData [i] = data [i];
			}
			_adhesionData.Data.PlotCount = (ushort)data.Length;
		}
		/// <summary>
		/// The index is ignored. The header is read from the blob's start and the floats from right
		/// after it. The image is taken from the offset header + PlotCount * 4, and Pressure is
		/// then copied into column 0.
		/// </summary>
		public override void SetRaw (int index, ISQLiteValue data) {
			var arr = data.ToBlob ().ToArray ();
			var pinnedData = System.Runtime.InteropServices.GCHandle.Alloc (arr, System.Runtime.InteropServices.GCHandleType.Pinned);
			var pinnedPtr = pinnedData.AddrOfPinnedObject ();
			_adhesionData.Data = (AdhesionData)Marshal.PtrToStructure (pinnedPtr, typeof (AdhesionData));
			var dataSize = Marshal.SizeOf (typeof (AdhesionData));
			var plotSize = (arr.Length - dataSize) / 4;
			var plotArray = new float [plotSize];
			Marshal.Copy (pinnedPtr + dataSize, plotArray, 0, plotSize);
			_adhesionData.PlotData = plotArray.Select (x => (SafeMarshalFloat)x).ToArray ();
			pinnedData.Free ();
			if (_adhesionData.Data.ImageSize > 0) {
				_adhesionData.ImageData = new byte [_adhesionData.Data.ImageSize];
				Array.Copy (arr, dataSize + _adhesionData.Data.PlotCount * 4, _adhesionData.ImageData, 0, _adhesionData.Data.ImageSize);
			}
			UpdateBaseValue ();
		}
		/// <summary>
		/// A '&gt;' anywhere in the input marks a reading that did not pop, and only the text after
		/// it is parsed; input without it marks a popped reading. For example, "&gt;12.5" clears
		/// IsPopped and parses "12.5".
		/// </summary>
		public override bool StoreEnteredValue (int column, string valueString) {
			var gtPos = valueString.IndexOf ('>');
			// Switching a reading between popped and '>' counts as a change even when the number
			// itself is the same.
			var willReachLimit = ((gtPos != -1) == IsPopped);
			string subString;
			if (gtPos != -1) {
				subString = valueString.SafeSubstring (gtPos + 1).Trim ();
				IsPopped = false;
			} else {
				subString = valueString.Trim ();
				IsPopped = true;
			}
			// Only when the base parse reports a change is Pressure set from the parsed column
			// value, which writes the record and syncs column 0 again.
			var modified = base.StoreEnteredValue (column, subString);
			if (modified) {
				Pressure = this [column];
			}
			if (willReachLimit) {
				modified = true;
			}
			return modified;
		}

		/// <summary>
		/// The "&gt;" prefix for readings that did not pop is the form StoreEnteredValue accepts,
		/// so displayed text can be entered back unchanged.
		/// </summary>
		public override string ToDisplayString (int column) {
			if (!IsPopped) {
				return ">" + base.ToDisplayString (column);
			} else {
				return base.ToDisplayString (column);
			}
		}
		/// <summary>
		/// Same prefix rule as ToDisplayString, applied to the text with its unit.
		/// </summary>
		public override string ToDisplayStringWithUnit (int column) {
			if (!IsPopped) {
				return ">" + base.ToDisplayStringWithUnit (column);
			} else {
				return base.ToDisplayStringWithUnit (column);
			}
		}

		/// <summary>
		/// Makes column 0 match the record's Pressure, so the base class displays and stores the
		/// record's value.
		/// </summary>
		private void UpdateBaseValue () {
			this [0] = (float)_adhesionData.Data.Pressure;
		}
	}
}
