/*
 * Drives the gauge protocol over one Bluetooth session. The constructor starts a long-running task
 * that pumps the raw comms every 2 ms until cancelled or until Process returns false. Link then
 * opens a remote-variable channel (0) and a batch channel (1) on that same raw comms and caches
 * the variable list. Settings and readings are fetched by variable name, and ProcessEntry pages
 * through a batch slot, decoding packed entry structs and turning ADC readings into conductance
 * with the latest calibration seen. Link must precede the other public calls, and Dispose stops
 * the pump.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;


using Galtadex.Mobile;

using TalriZa.Model;
using TalriZa.Services;
using TalriZa.Helpers;


namespace TalriZa.Services
{
	public class Gauge130MK1Interface : IDisposable
	{
		// ------------------------------------------------------------------------
		enum Units
		{
			/// <summary>
			/// The member order sets the integer codes read from CURR_UNITS, from 0 for Ugpcm2
			/// through 5 for Salinity.
			/// </summary>
			Ugpcm2,
			Mgpm2,
			Uspcm,
			Mspcm,
			Ppm,
			Salinity
		};

		#region PLC Structures

		// ------------------------------------------------------------------------
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct BatchEntry
		{
			/// <summary>
			/// Pack = 1 lays the header out as 8 bytes (two markers, a 16-bit index, a 32-bit
			/// time), so raw entry bytes map straight onto it. These two constants are used only in
			/// ProcessEntry's ADC conversion.
			/// </summary>
			public const double AdcMultiplier			= 0.05035400391;
			public const int SenseResistance			= 33000;

			/// <summary>
			/// ProcessEntry handles only the Active and DeletedWithTag values of Marker0; in
			/// Marker1, the calibration bit selects a calibration entry.
			/// </summary>
			public const byte BatchEntryActive			= 0xa5;
			public const byte BatchEntryPostCalBit		= 0x01;
			public const byte BatchEntryReopenedBit		= 0x04;
			public const byte BatchCalibrationEntryBit	= 0x02;
			public const byte BatchEntryBatch			= 0xbb;
			public const byte BatchEntryDeletedWithTag	= 0x05;
			public const byte BatchEntryBlank			= 0xff;

			public byte Marker0;
			public byte Marker1;
			public ushort Index;
			public uint Time;
		};

		// ------------------------------------------------------------------------
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct CalibrationEntry
		{
			/// <summary>
			/// Starts with the same header, so an entry first read as BatchEntry can be read again
			/// as this struct once its calibration bit is seen.
			/// </summary>
			public BatchEntry Header;
			public SafeMarshalFloat Gradient0;
			public SafeMarshalFloat Gradient1;
			public SafeMarshalFloat Gradient2;
			public SafeMarshalFloat Offset0;
			public SafeMarshalFloat Offset1;
			public SafeMarshalFloat Offset2;
			public Limits Limits;
			public SafeMarshalFloat ContaminationOffset;
			public ushort TemperatureCoefficient;
			public ushort ReferenceTemperature;
			public ushort TempCorrection;
			public ushort PeakAdc;
			public uint CalibrationTime;

			/// <summary>
			/// Index 0, 1 and 2 are chosen in ProcessEntry for quarter, half and full or other
			/// paper sizes; any other index throws.
			/// </summary>
			public float GetGradient (int index)
			{
				switch (index)
				{
					case 0:
						return (float) Gradient0;
					case 1:
						return (float) Gradient1;
					case 2:
						return (float) Gradient2;
					default:
						throw new Exception ("Invalid gradient index");
				}
			}

			// ------------------------------------------------------------------------
			public float GetOffset (int index)
			{
				switch (index)
				{
					case 0:
						return (float) Offset0;
					case 1:
						return (float) Offset1;
					case 2:
						return (float) Offset2;
					default:
						throw new Exception ("Invalid offset index");
				}
			}
		};

		// ------------------------------------------------------------------------
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct ReadingEntry
		{
			public const ushort PaperSizeNone			= 0;
			public const ushort PaperSizeQuarter		= 1;
			public const ushort PaperSizeHalf			= 2;
			public const ushort PaperSizeFull			= 3;

			/// <summary>
			/// Same header again; PaperSize picks the calibration index and Temperature feeds the
			/// compensation step.
			/// </summary>
			public BatchEntry Header;
			public ushort ADCReading;
			public ushort Temperature;
			public ushort PaperSize;
		};

		// ------------------------------------------------------------------------
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct Limits
		{
			public SafeMarshalFloat HighLimit;
			public SafeMarshalFloat LowLimit;
			/// <summary>
			/// Bit 0x01 enables HighLimit and bit 0x02 enables LowLimit when they are copied to the
			/// batch.
			/// </summary>
			public ushort LimitsEnabled;
		};

		// ------------------------------------------------------------------------
		public class ReadingProgress
		{
			/// <summary>
			/// Holds the state for one slot across ProcessEntry calls: FirstEntry makes only the
			/// first call open the slot, and CalibrationEntry keeps the latest calibration.
			/// Readings before the first calibration are skipped.
			/// </summary>
			public bool FirstEntry 
			{ 
				get; 
				set; 
			} = true;

			public CalibrationEntry? CalibrationEntry
			{
				get;
				set;
			}
		};

		#endregion

		private const int CancelCommsTimeout		= 3000;
		/// <summary>
		/// A float outside ±3.39e37 is treated as unset by FromGaugeFloat and IsGaugeValueEnabled.
		/// </summary>
		private const float MaxFloatCheck 			= 3.39e+37f;
		private const float MinFloat 				= -3.39e+38f;
		private const float MinFloatCheck 			= -3.39e+37f;

		// ------------------------------------------------------------------------
		MablethorpeBatchComms			_batchComms;
		bool							_disposed;
		/// <summary>
		/// _commsTask and _ts belong to the pump started in the constructor and are cleared
		/// together by EndComms.
		/// </summary>
		Task							_commsTask;
		MablethorpeRawComms				_raw;
		MablethorpeRemoteComms			_remoteComms;
		CancellationTokenSource			_ts;
		/// <summary>
		/// Fetched only by the first Link and reused by every name lookup; later Links keep it.
		/// </summary>
		List<MablethorpeVariable>		_variables;

		// ------------------------------------------------------------------------
		public Gauge130MK1Interface (IBluetoothSession session)
		{
			_raw		= new MablethorpeRawComms (session);

			StartComms ();
		}

		// ------------------------------------------------------------------------
		void StartComms ()
		{
			_ts					= new CancellationTokenSource ();
			var ct				= _ts.Token;

			_commsTask			= Task.Factory.StartNew (() => 
				{
					try
					{
						// The pump stops when cancelled or when Process reports false; an
						// exception is logged and also ends the loop.
						while (!_ts.IsCancellationRequested && _raw.Process ())
						{
							Thread.Sleep (2);
						}
					}
					catch (Exception e)
					{
						Galtadex.Mobile.LogHelper.Log (e.ToString ());
					}
				}, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}

		// ------------------------------------------------------------------------
		void EndComms ()
		{
			if (_ts != null && _commsTask != null)
			{
				// Waits up to CancelCommsTimeout for the pump before disposing the task and token
				// source.
				_ts.Cancel ();
				_commsTask.Wait (CancelCommsTimeout);
				_commsTask.Dispose ();
				_commsTask		= null;
				_ts.Dispose ();
				_ts				= null;
			}
		}

		// ------------------------------------------------------------------------
		~Gauge130MK1Interface ()
		{
			Dispose (false);
		}

		// ------------------------------------------------------------------------
		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		// ------------------------------------------------------------------------
		void Dispose (bool disposing)
		{
			// _disposed turns repeated Dispose calls into no-ops; only the explicit path stops the
			// pump.
			if (!_disposed)
			{
				if (disposing)
				{
					EndComms ();
				}

				_disposed = true;
			}
		}

		// ------------------------------------------------------------------------
		public void CloseLink ()
		{
			// Closes both channels created by Link, so Link must have run first.
			_batchComms.CloseLink ();
			_remoteComms.CloseLink ();
		}

		// ------------------------------------------------------------------------
		public void DisableBatching ()
		{
			var variable = _variables.Find (x => x.Name == "PC_COMMS");

			// PC_COMMS is read with a 10 s timeout and written to 0 only when it differs, so a
			// gauge already out of batching gets no write.
			if (Convert.ToInt32 (_remoteComms.GetVariable (variable, 10000)) != 0)
			{
				_remoteComms.SetVariable (variable, 0, 10000);
			}
		}

		// ------------------------------------------------------------------------
		public void EnableBatching ()
		{
			var variable = _variables.Find (x => x.Name == "PC_COMMS");

			// Same check as DisableBatching, writing 1 instead.
			if (Convert.ToInt32 (_remoteComms.GetVariable (variable, 10000)) != 1)
			{
				_remoteComms.SetVariable (variable, 1, 10000);
			}
		}

		// ------------------------------------------------------------------------
		public List<MablethorpeBatchDescriptor> GetBatchList ()
		{
			return _batchComms.GetBatchList ();
		}

		// ------------------------------------------------------------------------
		public Gauge130MK1Builds GetBuild ()
		{
			var variable = _variables.Find (x => x.Name == "C_BUILD_TYPE");

			// The raw variable value is converted to an unsigned integer and cast straight to the
			// build enum.
			return (Gauge130MK1Builds) Convert.ToUInt32 (_remoteComms.GetVariable (variable, 10000));
		}

		// ------------------------------------------------------------------------
		public bool GetLiveReading (out double[] value)
		{
			value								= null;

			var liveReadingVariable				= _variables.Find (x => x.Name == "LIVE_READING");
			var liveUnitsVariable				= _variables.Find (x => x.Name == "CURR_UNITS");
			string reading;
			Units units;

			try
			{
				// Any exception from either read (2 s timeout each) is logged and reported as no
				// reading.
				reading							= (string) _remoteComms.GetVariable (liveReadingVariable, 2000);
				units							= (Units) Convert.ToInt32 (_remoteComms.GetVariable (liveUnitsVariable, 2000));
			}
			catch (Exception e)
			{
				Galtadex.Mobile.LogHelper.Log (e.ToString ());
				return false;
			}

			BaseUnit doUnits					= null;

			double doValue;

			// The reading is parsed with the invariant culture; an unparsable string or a units
			// code outside the enum leaves doUnits null and returns false.
			if (Double.TryParse (reading, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out doValue))
			{
				switch (units)
				{
					case Units.Uspcm:
						doUnits				= new MicroSiemensPerCentimetre ();
						break;
					case Units.Mgpm2:
						doUnits				= new MiligramsPerMetreSquared ();
						break;
					case Units.Ugpcm2:
						doUnits				= new MicrogramsPerCentimetreSquared ();
						break;
					case Units.Salinity:
						doUnits				= new PercentSalinity ();
						break;
					case Units.Ppm:
						doUnits				= new PartsPerMillion ();
						break;
					case Units.Mspcm:
						doUnits				= new MiliSiemensPerCentimetre ();
						break;
				}

				if (doUnits != null)
				{
					// The parsed value and the gauge's unit go to the conversion of a
					// SurfaceCleanlinessUnits built on MicroSiemensPerCentimetre, which gives a
					// one-element array.
					var storedUnit			= new SurfaceCleanlinessUnits (new MicroSiemensPerCentimetre ());

					value					= new double[] { storedUnit.StoreUnit.Convert (storedUnit, doUnits, doValue, false) };

					return true;
				}
			}

			return false;
		}

		// ------------------------------------------------------------------------
		public void Link ()
		{
			// Each call replaces both comms objects, so a relink after CloseLink starts new
			// channels.
			_remoteComms						= new MablethorpeRemoteComms (_raw, 0);
			_remoteComms.Link ();

			_batchComms							= new MablethorpeBatchComms (_raw, 1);
			_batchComms.Link ();

			if (_variables == null)
			{
				_variables						= _remoteComms.GetVariables ();
			}
		}

		// ------------------------------------------------------------------------
		private string ProcessMaterialName (byte[] materialName)
		{
			// Stops at the first zero byte. Byte 6 inserts the localized user-material text and
			// skips itself plus the next two bytes; bytes 0x20 to 0xFE are copied as characters
			// and other bytes are dropped. For example, {0x41, 6, a, b, 0x42, 0} gives "A" +
			// UserMaterial + "B".
			var name				= "";
			int count				= 0;

			while (count < materialName.Length)
			{
				if (materialName[count] == 0)
				{
					break;
				}
				else if (materialName[count] == 6)
				{
					name			+= TalriZa.Portable.AppResources.UserMaterial;
					count			+= 3;
				}
				else if (materialName[count] >= 0x20 && materialName[count] < 0xff)
				{
					name			+= ((char) materialName[count]).ToString ();
					count			+= 1;
				}
				else
				{
					count			+= 1;
				}
			}

			return name;
		}

		private double FromGaugeFloat (float value)
		{
			// Values beyond ±3.39e37 become NaN: 5e37 gives NaN, while 1.5 passes through
			// unchanged.
			if (value < MinFloatCheck || value > MaxFloatCheck)
			{
				return double.NaN;
			}
			else
			{
				return value;
			}
		}

		private bool IsGaugeValueEnabled (float value)
		{
			// True only for a value that is not NaN and lies inside the same range.
			return (!float.IsNaN (value) && value >= MinFloatCheck && value <= MaxFloatCheck);
		}

		// ------------------------------------------------------------------------
		public bool ProcessEntry (ushort batchNumber, ReadingProgress progress, SurfaceCleanlinessBatch batch)
		{
			List<byte[]> data;

			// The first call opens the slot, fetches the first page and clears VisibleColumns so
			// the caller can set them after the download; later calls fetch the next page.
			if (progress.FirstEntry)
			{
				_batchComms.Open (batchNumber);

				data					= _batchComms.GetFirstEntries ();
				progress.FirstEntry		= false;

				batch.VisibleColumns = new string[]{};
			}
			else
			{
				data					= _batchComms.GetNextEntries ();
			}

			// A null or empty page ends the slot. Any other page returns true even if it added no
			// rows, so callers loop until this point.
			if (data == null || data.Count == 0)
			{
				return false;
			}

			foreach (var entry in data)
			{
				var batchEntry = entry.BytesToStructure<BatchEntry> (0);

				// Entries whose Marker0 is neither Active nor DeletedWithTag are ignored; among
				// the rest, Marker1's calibration bit marks a calibration entry.
				if ((batchEntry.Marker0 == BatchEntry.BatchEntryActive || batchEntry.Marker0 == BatchEntry.BatchEntryDeletedWithTag) &&
					(batchEntry.Marker1 & BatchEntry.BatchCalibrationEntryBit) != 0)
				{
					var calEntry 		= entry.BytesToStructure<CalibrationEntry> (0);

					// The contamination offset is taken only while the batch has no rows, so in a
					// chained download the first slot's calibration sets it. Limits and the
					// current calibration update on every calibration entry.
					if (batch.RowCount == 0)
					{
						batch.SetOffsetValue (0, (float) calEntry.ContaminationOffset);
					}

					batch.SetLimitEnabled (0, "LowLimit", (calEntry.Limits.LimitsEnabled & 0x02) != 0);
					batch.SetLimitEnabled (0, "HighLimit", (calEntry.Limits.LimitsEnabled & 0x01) != 0);
					batch.SetLimitValue (0, "LowLimit", (float) calEntry.Limits.LowLimit);
					batch.SetLimitValue (0, "HighLimit", (float) calEntry.Limits.HighLimit);

					progress.CalibrationEntry = calEntry;
				}
				else if (batchEntry.Marker0 == BatchEntry.BatchEntryActive || batchEntry.Marker0 == BatchEntry.BatchEntryDeletedWithTag)
				{
					// Readings before any calibration entry are dropped, since the conversion
					// needs PeakAdc, the offsets and the gradients.
					if (progress.CalibrationEntry != null)
					{
						var rdEntry 	= entry.BytesToStructure<ReadingEntry> (0);

						int index		= 2;

						switch(rdEntry.PaperSize)
						{
						case ReadingEntry.PaperSizeQuarter:
							index		= 0;
							break;
						case ReadingEntry.PaperSizeHalf:
							index		= 1;
							break;
						case ReadingEntry.PaperSizeNone:
						case ReadingEntry.PaperSizeFull:
						default:
							index		= 2;
							break;
						}

						// The ADC multiplier cancels out, leaving conductance = (PeakAdc − ADC) /
						// (ADC × 33000). PeakAdc 4000 and ADC 1000 give resistance 11000 and
						// conductance ≈ 9.09e-5, before the offset and gradient for the paper-size
						// index are applied.
						var current		= ((progress.CalibrationEntry.Value.PeakAdc - rdEntry.ADCReading) * BatchEntry.AdcMultiplier) / BatchEntry.SenseResistance;
						var resistance	= (rdEntry.ADCReading * BatchEntry.AdcMultiplier) / current;
						var conductance = 1 / resistance;

						conductance -= progress.CalibrationEntry.Value.GetOffset (index);
						conductance /= progress.CalibrationEntry.Value.GetGradient (index);

						// Compensate for temperature
						if (progress.CalibrationEntry.Value.TempCorrection != 0)
						{
							// Temperatures are scaled by 1/10 and the coefficient by 1/1000:
							// reading 250, reference 200 and coefficient 20 give 1 + 0.02 × 5 =
							// 1.1, and the conductance is divided by 1.1.
							var tempCompensation = (rdEntry.Temperature / 10.0) - (progress.CalibrationEntry.Value.ReferenceTemperature / 10.0);

							tempCompensation = 1 + ((progress.CalibrationEntry.Value.TemperatureCoefficient / 1000.0) * tempCompensation);

							conductance /= tempCompensation;
						}

						// Subtracts the batch's stored offset and clamps at zero, so no stored
						// reading is negative.
						conductance -= batch.GetOffsetValue (0);
						conductance = Math.Max (0, conductance);

						DateTime epoch		= new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

						epoch				= epoch.AddSeconds (rdEntry.Header.Time);

						BatchReadingFlags flags;

						// Deleted-with-tag readings are kept but marked GaugeExcluded instead of
						// IncludeInStats.
						if (batchEntry.Marker0 == BatchEntry.BatchEntryDeletedWithTag)
						{
							flags			= BatchReadingFlags.GaugeExcluded;
						}
						else
						{
							flags			= BatchReadingFlags.IncludeInStats;
						}

						// The reading time is the entry header's seconds since 1970, added to a
						// local-kind epoch.
						var reading			= batch.AddReading (epoch, new double[] {conductance}, flags, double.NaN, double.NaN, "", -1, true);

						batch.UpdateColumnsForReading (reading);
					}
				}
			}

			return true;
		}
	}
}
