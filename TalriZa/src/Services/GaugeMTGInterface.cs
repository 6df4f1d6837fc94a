using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Galtadex.Mobile;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// Protocol of the MTG/PTG/304/307 ultrasonic material thickness gauges over the Mablethorpe
    /// layers (see MablethorpeGaugeInterface for link, slots, PC_COMMS, C_BUILD_TYPE, entry header
    /// and times). Multi-byte values are little-endian; thicknesses are IEEE floats in mm,
    /// velocities in m/s.
    ///
    /// Variables:
    ///   PROBE_INFO  byte array, 48 bytes (ProbeInfo): transducer serial 8 bytes, frequency
    ///               12 bytes, size 12 bytes, delay line code 12 bytes (ASCII, NUL padded),
    ///               velocity uint16 (m/s), probe type uint16 (bit fields, see
    ///               GaugeMTGLiveReading).
    ///   LAST_RDG    byte array: the live readings since the last read, as zero or more
    ///               LiveRecords of 8 bytes back to back: value float, measurement mode byte
    ///               (GaugeMTGMeasurementMode), flags byte (bit 0: a scan preview, not a held
    ///               reading), 2 spare bytes. Reading it clears it.
    ///
    /// Batch descriptor: BatchDataType category MaterialVelocity (0x0400) marks a velocity batch,
    /// anything else a thickness batch; BatchType bit Grid (0x10) marks a grid batch whose
    /// BatchTypeParam holds rows in its high byte and columns in its low byte.
    ///
    /// Batch entries:
    ///   calibration entry (Marker1 bit 0x02), 82 bytes: header (8), calibration time uint32,
    ///   calibration method byte (UltrasonicBatchCalibrationMethods), material byte
    ///   (UltrasonicBatchMaterials), velocity uint16 (m/s), point 1 and point 2 thickness floats
    ///   (mm), ProbeInfo (48), measurement mode byte, limits enabled byte (bit 0 low, bit 1 high),
    ///   low and high limit floats.
    ///   reading entry, 16 bytes: header (8), value float, measurement mode byte, 3 spare bytes.
    /// </summary>
    public class GaugeMTGInterface : MablethorpeGaugeInterface
    {
        private const int LiveReadingTimeout = 2000;

        public GaugeMTGInterface(IBluetoothSession session)
            : base(session)
        {
        }

        public GaugeMTGBuilds GetBuild()
        {
            return (GaugeMTGBuilds)GetBuildCode();
        }

        public GaugeMTGInfo GetGaugeInfo()
        {
            var data = GetByteArrayVariable("PROBE_INFO");

            if (data == null || data.Length < Marshal.SizeOf<ProbeInfo>())
            {
                throw new Exception("Gauge sent no probe information");
            }

            return data.BytesToStructure<ProbeInfo>().ToGaugeInfo();
        }

        public bool GetLiveReading(out List<LiveRecord> readings)
        {
            readings = null;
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

            var length = Marshal.SizeOf<LiveRecord>();

            if (data == null || data.Length < length)
            {
                return false;
            }

            readings = new List<LiveRecord>();

            for (var offset = 0; offset + length <= data.Length; offset += length)
            {
                readings.Add(data.BytesToStructure<LiveRecord>(offset));
            }

            return true;
        }

        /// <summary>
        /// Reads one block of entries of a slot into the batch. False once the slot has no more
        /// entries; callers loop with the same progress until then.
        /// </summary>
        public bool ProcessEntry(ushort batchNumber, ReadingProgress progress, UltrasonicBatch batch)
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

                if (!header.IsUsed)
                {
                    continue;
                }

                if (header.IsCalibration)
                {
                    var calibration = item.BytesToStructure<CalibrationEntry>();
                    ApplyCalibration(calibration, batch);
                    progress.CalibrationEntry = calibration;
                    continue;
                }

                var entry = item.BytesToStructure<ReadingEntry>();
                var mode = (GaugeMTGMeasurementMode)entry.MeasurementMode;

                // A velocity reading belongs only in a velocity batch, and a thickness reading only
                // in a thickness batch.
                if ((mode == GaugeMTGMeasurementMode.ModeVelocity) != (batch is MaterialVelocityBatch))
                {
                    continue;
                }

                var reading = batch.AddReading(TimeOfEntry(header, progress), new[] { FromGaugeFloat(entry.Value) }, header.ReadingFlags, double.NaN, double.NaN, ReferenceOf(mode));
                batch.UpdateColumnsForReading(reading);
            }

            return true;
        }

        /// <summary>
        /// The reading reference stored with a reading of each mode, as GaugeMTGLiveReading stores
        /// it.
        /// </summary>
        public static string ReferenceOf(GaugeMTGMeasurementMode mode)
        {
            switch (mode)
            {
                case GaugeMTGMeasurementMode.ModeEE:
                    return "EE";
                case GaugeMTGMeasurementMode.ModePE:
                    return "PE";
                case GaugeMTGMeasurementMode.ModeIE:
                    return "IE";
                case GaugeMTGMeasurementMode.ModePlas:
                    return "PLAS";
                default:
                    return "";
            }
        }

        private static string FromAscii(byte[] data)
        {
            return data == null ? "" : Encoding.ASCII.GetString(data).Split('\0')[0].Trim();
        }

        private static void ApplyCalibration(CalibrationEntry calibration, UltrasonicBatch batch)
        {
            var probe = calibration.Probe.ToGaugeInfo();
            var info = new UltrasonicBatch.CalibrationInfo
            {
                Date = FromGaugeTime(calibration.CalibrationTime) ?? default(DateTime),
                UltrasonicCalibrationMethod = (UltrasonicBatchCalibrationMethods)calibration.CalibrationMethod,
                UltrasonicMaterial = (UltrasonicBatchMaterials)calibration.Material,
                Velocity = calibration.Velocity,
                Point1Thickness = FromGaugeFloat(calibration.Point1Thickness),
                Point2Thickness = FromGaugeFloat(calibration.Point2Thickness),
                TransducerSerial = probe.TransducerSerial,
                TransducerFrequency = probe.TransducerFrequency,
                TransducerSize = probe.TransducerSize,
                TransducerDelayLineCode = probe.TransducerDelayLineCode,
                TransducerTypeAccessory = (UltrasonicBatchTransducerTypeAccessory)(probe.ProbeType & 0x03),
                TransducerTypeElement = (UltrasonicBatchTransducerTypeElement)((probe.ProbeType >> 2) & 0x07),
                TransducerTypeDamping = (UltrasonicBatchTransducerTypeDamping)((probe.ProbeType >> 5) & 0x03),
                TransducerTypeResolution = (UltrasonicBatchTransducerTypeResolution)((probe.ProbeType >> 7) & 0x01),
                TransducerTypeTemperature = (UltrasonicBatchTransducerTypeTemperature)((probe.ProbeType >> 8) & 0x01)
            };

            batch.BatchCalibrationInfo = info;

            batch.SetLimitEnabled(0, "LowLimit", (calibration.LimitsEnabled & 0x01) != 0 && IsGaugeValueEnabled(calibration.LowLimit));
            batch.SetLimitEnabled(0, "HighLimit", (calibration.LimitsEnabled & 0x02) != 0 && IsGaugeValueEnabled(calibration.HighLimit));

            if (IsGaugeValueEnabled(calibration.LowLimit))
            {
                batch.SetLimitValue(0, "LowLimit", calibration.LowLimit);
            }

            if (IsGaugeValueEnabled(calibration.HighLimit))
            {
                batch.SetLimitValue(0, "HighLimit", calibration.HighLimit);
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CalibrationEntry
        {
            public BatchEntry Header;
            public uint CalibrationTime;
            public byte CalibrationMethod;
            public byte Material;
            public ushort Velocity;
            public SafeMarshalFloat Point1Thickness;
            public SafeMarshalFloat Point2Thickness;
            public ProbeInfo Probe;
            public byte MeasurementMode;
            public byte LimitsEnabled;
            public SafeMarshalFloat LowLimit;
            public SafeMarshalFloat HighLimit;
        }

        /// <summary>
        /// One live reading, 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LiveRecord
        {
            public const byte PreviewFlag = 0x01;

            public SafeMarshalFloat Value;
            public GaugeMTGMeasurementMode MeasurementMode;
            public byte Flags;
            public ushort Spare;

            public bool IsPreview
            {
                get { return (Flags & PreviewFlag) != 0; }
            }

            public double ValueOrNaN
            {
                get { return FromGaugeFloat(Value); }
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ProbeInfo
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Serial;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] Frequency;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] Size;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] DelayLine;

            public ushort Velocity;
            public ushort ProbeType;

            public GaugeMTGInfo ToGaugeInfo()
            {
                return new GaugeMTGInfo
                {
                    TransducerSerial = FromAscii(Serial),
                    TransducerFrequency = FromAscii(Frequency),
                    TransducerSize = FromAscii(Size),
                    TransducerDelayLineCode = FromAscii(DelayLine),
                    Velocity = Velocity,
                    ProbeType = ProbeType
                };
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ReadingEntry
        {
            public BatchEntry Header;
            public SafeMarshalFloat Value;
            public byte MeasurementMode;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] Spare;
        }

        /// <summary>
        /// One per slot; CalibrationEntry is the last calibration seen in it.
        /// </summary>
        public class ReadingProgress : MablethorpeEntryProgress
        {
            public CalibrationEntry? CalibrationEntry { get; set; }
        }
    }
}
