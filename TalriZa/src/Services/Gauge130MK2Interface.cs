using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Galtadex.Mobile;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// Protocol of the 130MK2 surface cleanliness / conductivity gauge over the Mablethorpe layers
    /// (see MablethorpeGaugeInterface for link, slots, PC_COMMS, C_BUILD_TYPE, entry header, data
    /// entries and times). Multi-byte values are little-endian; every reading value is an IEEE
    /// float in µS/cm, already corrected by the gauge.
    ///
    /// Variables:
    ///   CURR_CAL   byte array, 4 bytes (Calibration): measurement mode (Gauge130MK2MeasurementMode,
    ///              SC = 0, CD = 1), cleanliness mode (SurfaceCleanlinessBatchMode), profile
    ///              correction (SurfaceCleanlinessBatchProfileCorrection), reading mode
    ///              (Gauge130MK2ReadingMode). Writing it sets the gauge's mode at once.
    ///   LAST_RDG   byte array: empty when no reading was taken since the last read, else one
    ///              LiveRecord: reading mode byte, spare byte, value count uint16, then that many
    ///              floats (one value, or the scan map of a Profiler build). Reading it clears it.
    ///
    /// Batch statistics (BatchGetStats of the batch opened last), BatchStats, 16 bytes:
    ///   measurement mode, cleanliness mode, profile correction, limits enabled (bit 0 high,
    ///   bit 1 low) bytes; high limit, low limit, contamination offset floats.
    ///
    /// Batch entries: ReadingEntry, 32 bytes + 4 per scan value: header (8), reading mode byte
    /// (0 single, 1 quadrant, 2 scan), spare byte, value float, quadrant 1-4 floats, scan value
    /// count uint16, then the scan values. Calibration entries carry no reading and are skipped.
    /// An entry without its own time takes the time its data entry gave.
    /// </summary>
    public class Gauge130MK2Interface : MablethorpeGaugeInterface
    {
        private const int LiveReadingTimeout = 2000;

        private Gauge130MK2ReadingMode _readingMode = Gauge130MK2ReadingMode.Single;

        public Gauge130MK2Interface(IBluetoothSession session)
            : base(session)
        {
        }

        public Gauge130MK2Builds GetBuild()
        {
            return (Gauge130MK2Builds)GetBuildCode();
        }

        public Calibration GetCurrentCalibration()
        {
            var data = GetByteArrayVariable("CURR_CAL");

            if (data == null || data.Length < Marshal.SizeOf<Calibration>())
            {
                throw new Exception("Gauge sent no calibration");
            }

            var calibration = data.BytesToStructure<Calibration>();
            _readingMode = calibration.ReadingMode;

            return calibration;
        }

        public bool GetNormalLiveReading(out float value)
        {
            value = float.NaN;

            if (!GetLiveRecord(out var values) || values.Length == 0)
            {
                return false;
            }

            value = values[0];

            return !float.IsNaN(value);
        }

        public bool GetProfileLiveReading(out float[] values)
        {
            if (!GetLiveRecord(out values) || values.Length == 0)
            {
                values = null;
                return false;
            }

            return true;
        }

        public void ProcessConductivityBatchHeader(Gauge130MK2Batch gaugeBatch, ConductivityBatch batch)
        {
            ApplyDates(gaugeBatch, batch);

            var stats = GetStats();
            ApplyLimits(stats, batch);
        }

        public bool ProcessConductivityEntry(ushort batchNumber, ReadingProgress progress, ConductivityBatch batch)
        {
            if (progress.FirstEntry)
            {
                batch.VisibleColumns = new string[0];
            }

            var data = ReadEntries(batchNumber, progress);

            if (data == null || data.Count == 0)
            {
                return false;
            }

            foreach (var item in data)
            {
                var header = item.BytesToStructure<BatchEntry>();

                if (!header.IsUsed || header.IsCalibration)
                {
                    continue;
                }

                var entry = item.BytesToStructure<ReadingEntry>();
                var reading = batch.AddReading(TimeOfEntry(header, progress), new[] { FromGaugeFloat(entry.Value) }, header.ReadingFlags);
                batch.UpdateColumnsForReading(reading);
            }

            return true;
        }

        /// <summary>
        /// Reads one block of the slot's data entries into the progress; false once there are no
        /// more. Must run to the end before the slot's entries are processed with the same
        /// progress.
        /// </summary>
        public bool ProcessDataEntry(ushort batchNumber, ReadingProgress progress)
        {
            return ReadEntryTimes(batchNumber, progress);
        }

        public void ProcessSurfaceCleanlinessBatchHeader(Gauge130MK2Batch gaugeBatch, SurfaceCleanlinessBatch batch)
        {
            ApplyDates(gaugeBatch, batch);

            var stats = GetStats();
            batch.CleanlinessMode = (SurfaceCleanlinessBatchMode)stats.CleanlinessMode;
            batch.ProfileCorrection = (SurfaceCleanlinessBatchProfileCorrection)stats.ProfileCorrection;

            // The offset is recorded once, from the first slot, before any reading is added.
            if (batch.RowCount == 0 && IsGaugeValueEnabled(stats.ContaminationOffset))
            {
                batch.SetOffsetValue(0, stats.ContaminationOffset);
            }

            ApplyLimits(stats, batch);
        }

        public bool ProcessSurfaceCleanlinessEntry(ushort batchNumber, ReadingProgress progress, SurfaceCleanlinessBatch batch)
        {
            if (progress.FirstEntry)
            {
                batch.VisibleColumns = new string[0];
            }

            var data = ReadEntries(batchNumber, progress);

            if (data == null || data.Count == 0)
            {
                return false;
            }

            var entrySize = Marshal.SizeOf<ReadingEntry>();

            foreach (var item in data)
            {
                var header = item.BytesToStructure<BatchEntry>();

                if (!header.IsUsed || header.IsCalibration)
                {
                    continue;
                }

                var entry = item.BytesToStructure<ReadingEntry>();
                var time = TimeOfEntry(header, progress);
                IBatchReading reading;

                if ((Gauge130MK2ReadingMode)entry.ReadingMode == Gauge130MK2ReadingMode.Scan && entry.MeasurementCount > 0)
                {
                    var count = Math.Min(entry.MeasurementCount, (item.Length - entrySize) / sizeof(float));
                    var measurements = new float[count];

                    for (var i = 0; i < count; i++)
                    {
                        measurements[i] = BitConverter.ToSingle(item, entrySize + i * sizeof(float));
                    }

                    var scanReading = (SurfaceCleanlinessBatchReading)batch.AllocateReading(header.ReadingFlags);
                    scanReading.HasTime = time.HasValue;

                    if (time.HasValue)
                    {
                        scanReading.Time = time.Value;
                    }

                    scanReading.ExtendedReading = true;
                    scanReading.SetMeasurements(measurements);
                    batch.AddReading(scanReading, true);
                    reading = scanReading;
                }
                else if ((Gauge130MK2ReadingMode)entry.ReadingMode == Gauge130MK2ReadingMode.Quadrant)
                {
                    reading = batch.AddReading(time, new[]
                    {
                        FromGaugeFloat(entry.Value),
                        FromGaugeFloat(entry.Quadrant1),
                        FromGaugeFloat(entry.Quadrant2),
                        FromGaugeFloat(entry.Quadrant3),
                        FromGaugeFloat(entry.Quadrant4)
                    }, header.ReadingFlags);
                }
                else
                {
                    reading = batch.AddReading(time, new[]
                    {
                        FromGaugeFloat(entry.Value), double.NaN, double.NaN, double.NaN, double.NaN
                    }, header.ReadingFlags);
                }

                batch.UpdateColumnsForReading(reading);
            }

            return true;
        }

        /// <summary>
        /// Sets the gauge's measurement mode, cleanliness mode and profile correction at once; the
        /// reading mode is kept as last read.
        /// </summary>
        public void SetImmediateMode(Gauge130MK2MeasurementMode measurementMode, SurfaceCleanlinessBatchMode cleanlinessMode, SurfaceCleanlinessBatchProfileCorrection profileCorrection)
        {
            var calibration = new Calibration
            {
                MeasurementMode = measurementMode,
                BresleMode = (byte)cleanlinessMode,
                ProfileCorrection = (byte)profileCorrection,
                ReadingMode = _readingMode
            };

            SetVariable("CURR_CAL", MarshalHelper.StructureToBytes(calibration));
        }

        private static void ApplyDates(Gauge130MK2Batch gaugeBatch, Batch batch)
        {
            // A chained set (slot -1) has no dates of its own.
            if (gaugeBatch.CreatedDate != default(DateTime))
            {
                batch.CreatedDate = gaugeBatch.CreatedDate;
            }

            if (gaugeBatch.UpdatedDate != default(DateTime))
            {
                batch.UpdatedDate = gaugeBatch.UpdatedDate;
            }
        }

        private static void ApplyLimits(BatchStats stats, Batch batch)
        {
            batch.SetLimitEnabled(0, "HighLimit", (stats.LimitsEnabled & 0x01) != 0 && IsGaugeValueEnabled(stats.HighLimit));
            batch.SetLimitEnabled(0, "LowLimit", (stats.LimitsEnabled & 0x02) != 0 && IsGaugeValueEnabled(stats.LowLimit));

            if (IsGaugeValueEnabled(stats.HighLimit))
            {
                batch.SetLimitValue(0, "HighLimit", stats.HighLimit);
            }

            if (IsGaugeValueEnabled(stats.LowLimit))
            {
                batch.SetLimitValue(0, "LowLimit", stats.LowLimit);
            }
        }

        private bool GetLiveRecord(out float[] values)
        {
            values = null;
            byte[] data;

            try
            {
                data = GetByteArrayVariable("LAST_RDG", LiveReadingTimeout);
            }
            catch (Exception e)
            {
                LogHelper.Log(e.ToString());
                return false;
            }

            const int recordHeaderSize = 4;

            if (data == null || data.Length < recordHeaderSize)
            {
                return false;
            }

            var count = Math.Min(BitConverter.ToUInt16(data, 2), (data.Length - recordHeaderSize) / sizeof(float));
            values = new float[count];

            for (var i = 0; i < count; i++)
            {
                values[i] = BitConverter.ToSingle(data, recordHeaderSize + i * sizeof(float));
            }

            return true;
        }

        private BatchStats GetStats()
        {
            var data = BatchComms.GetStats();

            if (data == null || data.Length == 0)
            {
                throw new Exception("Gauge sent no batch statistics");
            }

            return data.BytesToStructure<BatchStats>();
        }

        /// <summary>
        /// The gauge's current modes, 4 bytes in this order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Calibration
        {
            public Gauge130MK2MeasurementMode MeasurementMode;
            public byte BresleMode;
            public byte ProfileCorrection;
            public Gauge130MK2ReadingMode ReadingMode;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BatchStats
        {
            public byte MeasurementMode;
            public byte CleanlinessMode;
            public byte ProfileCorrection;
            public byte LimitsEnabled;
            public SafeMarshalFloat HighLimit;
            public SafeMarshalFloat LowLimit;
            public SafeMarshalFloat ContaminationOffset;
        }

        /// <summary>
        /// The fixed part of a reading entry; scan values follow it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ReadingEntry
        {
            public BatchEntry Header;
            public byte ReadingMode;
            public byte Spare;
            public SafeMarshalFloat Value;
            public SafeMarshalFloat Quadrant1;
            public SafeMarshalFloat Quadrant2;
            public SafeMarshalFloat Quadrant3;
            public SafeMarshalFloat Quadrant4;
            public ushort MeasurementCount;
        }

        /// <summary>
        /// One per slot, shared by ProcessDataEntry and the entry reads of that slot.
        /// </summary>
        public class ReadingProgress : MablethorpeEntryProgress
        {
        }
    }
}
