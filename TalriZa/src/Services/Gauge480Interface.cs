using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Galtadex.Mobile;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// Protocol of the 480 appearance gauge over the Mablethorpe layers (see
    /// MablethorpeGaugeInterface for link, slots, PC_COMMS, C_BUILD_TYPE, entry header and times).
    ///
    /// All multi-byte values are little-endian; floats are IEEE single precision in the batch's
    /// store units (gloss units, reflectance, haze, DOI, log haze, RSPEC, RIQ).
    ///
    /// Variables:
    ///   LAST_RDG   byte array: the live readings taken since the last read, as zero or more
    ///              AppearanceValues records (102 bytes each) back to back; empty when none. The
    ///              gauge forgets them once they are read.
    ///
    /// Batch entries (slot 1):
    ///   calibration entry (Marker1 bit 0x02), CalibrationEntry, 88 bytes:
    ///     header (8), calibration time uint32, serial 8 bytes ASCII (NUL padded),
    ///     reference 20/60/85 float, error 20/60/85 float, standard name 16 bytes ASCII,
    ///     limits enabled byte (bit 0: 20°, bit 1: 60°, bit 2: 85°), low/high limit pairs for
    ///     20°, 60° and 85° gloss (6 floats), 3 spare bytes.
    ///   reading entry, ReadingEntry, 110 bytes: header (8), AppearanceValues (102).
    ///   AppearanceValues: 25 floats in the order of AppearanceBatch's data columns (20, 60, 85
    ///     gloss; DOI; log haze; haze; RSPEC; 20, 60, 85 reflectance; min/max of 20, 60, 85
    ///     gloss; min/max of 20, 60, 85 reflectance; haze min/max; RIQ), then a status uint16.
    ///   Entries marked deleted-with-tag are kept as gauge-excluded readings; readings before the
    ///   first calibration entry are kept too (the 480 needs no calibration to convert them).
    /// </summary>
    public class Gauge480Interface : MablethorpeGaugeInterface
    {
        /// <summary>
        /// Live polls use a short timeout; a failed poll only means no reading this time.
        /// </summary>
        private const int LiveReadingTimeout = 2000;

        public Gauge480Interface(IBluetoothSession session)
            : base(session)
        {
        }

        public Gauge480Builds GetBuild()
        {
            return (Gauge480Builds)GetBuildCode();
        }

        public bool GetLiveReading(out List<double[]> values)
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

            var length = Marshal.SizeOf<AppearanceValues>();

            if (data == null || data.Length < length)
            {
                return false;
            }

            // A trailing part record is ignored.
            values = new List<double[]>();

            for (var offset = 0; offset + length <= data.Length; offset += length)
            {
                values.Add(data.BytesToStructure<AppearanceValues>(offset).ToColumnValues());
            }

            return true;
        }

        /// <summary>
        /// Reads one block of entries of a slot into the batch. False once the slot has no more
        /// entries; callers loop with the same progress until then.
        /// </summary>
        public bool ProcessEntry(ushort batchNumber, ReadingProgress progress, AppearanceBatch batch)
        {
            if (progress.FirstEntry)
            {
                // Columns are rebuilt from the readings as they are added.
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

                var reading = item.BytesToStructure<ReadingEntry>();
                var values = reading.Values.ToColumnValues();
                var row = new double[batch.ColumnCount];

                for (var i = 0; i < row.Length; i++)
                {
                    row[i] = double.NaN;
                }

                // Placed by column id, so a batch whose columns are ordered otherwise still gets
                // each value in its own column.
                for (var i = 0; i < AppearanceValues.ColumnIds.Length; i++)
                {
                    var column = batch.IndexOfDataColumn(AppearanceValues.ColumnIds[i]);

                    if (column >= 0 && column < row.Length)
                    {
                        row[column] = values[i];
                    }
                }

                var batchReading = batch.AddReading(TimeOfEntry(reading.Header, progress), row, reading.Header.ReadingFlags);
                batch.UpdateColumnsForReading(batchReading);
            }

            return true;
        }

        private static string FromAscii(byte[] data)
        {
            return data == null ? "" : Encoding.ASCII.GetString(data).Split('\0')[0].Trim();
        }

        private void ApplyCalibration(CalibrationEntry calibration, AppearanceBatch batch)
        {
            var info = new AppearanceBatch.CalibrationInfo
            {
                Date = FromGaugeTime(calibration.CalibrationTime) ?? default(DateTime),
                Serial = FromAscii(calibration.Serial),
                Enabled = true,
                Reference20 = FromGaugeFloat(calibration.Reference20),
                Reference60 = FromGaugeFloat(calibration.Reference60),
                Reference85 = FromGaugeFloat(calibration.Reference85),
                Error20 = FromGaugeFloat(calibration.Error20),
                Error60 = FromGaugeFloat(calibration.Error60),
                Error85 = FromGaugeFloat(calibration.Error85)
            };

            batch.BatchCalibrationInfo = info;
            batch.StandardName = FromAscii(calibration.StandardName);

            if (info.Date != default(DateTime))
            {
                batch.CalibratedDate = info.Date;
            }

            SetLimits(batch, "20GLOSS", (calibration.LimitsEnabled & 0x01) != 0, calibration.Low20, calibration.High20);
            SetLimits(batch, "60GLOSS", (calibration.LimitsEnabled & 0x02) != 0, calibration.Low60, calibration.High60);
            SetLimits(batch, "85GLOSS", (calibration.LimitsEnabled & 0x04) != 0, calibration.Low85, calibration.High85);
        }

        private void SetLimits(AppearanceBatch batch, string columnId, bool enabled, float low, float high)
        {
            var column = batch.IndexOfDataColumn(columnId);

            if (column < 0)
            {
                return;
            }

            batch.SetLimitEnabled(column, "LowLimit", enabled && IsGaugeValueEnabled(low));
            batch.SetLimitEnabled(column, "HighLimit", enabled && IsGaugeValueEnabled(high));

            if (IsGaugeValueEnabled(low))
            {
                batch.SetLimitValue(column, "LowLimit", low);
            }

            if (IsGaugeValueEnabled(high))
            {
                batch.SetLimitValue(column, "HighLimit", high);
            }
        }

        /// <summary>
        /// One appearance measurement, 102 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AppearanceValues
        {
            /// <summary>
            /// The AppearanceBatch column of each value, in record order.
            /// </summary>
            public static readonly string[] ColumnIds =
            {
                "20GLOSS", "60GLOSS", "85GLOSS",
                "DOI", "LOGHAZE", "HAZE",
                "RSPEC",
                "20REF", "60REF", "85REF",
                "20GLOSSMIN", "20GLOSSMAX",
                "60GLOSSMIN", "60GLOSSMAX",
                "85GLOSSMIN", "85GLOSSMAX",
                "20REFMIN", "20REFMAX",
                "60REFMIN", "60REFMAX",
                "85REFMIN", "85REFMAX",
                "HAZEMIN", "HAZEMAX",
                "RIQ"
            };

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 25)]
            public SafeMarshalFloat[] Values;

            public ushort Status;

            public double[] ToColumnValues()
            {
                var result = new double[ColumnIds.Length];

                for (var i = 0; i < result.Length; i++)
                {
                    result[i] = Values == null || i >= Values.Length ? double.NaN : FromGaugeFloat(Values[i]);
                }

                return result;
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CalibrationEntry
        {
            public BatchEntry Header;
            public uint CalibrationTime;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Serial;

            public SafeMarshalFloat Reference20;
            public SafeMarshalFloat Reference60;
            public SafeMarshalFloat Reference85;
            public SafeMarshalFloat Error20;
            public SafeMarshalFloat Error60;
            public SafeMarshalFloat Error85;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] StandardName;

            public byte LimitsEnabled;
            public SafeMarshalFloat Low20;
            public SafeMarshalFloat High20;
            public SafeMarshalFloat Low60;
            public SafeMarshalFloat High60;
            public SafeMarshalFloat Low85;
            public SafeMarshalFloat High85;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] Spare;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ReadingEntry
        {
            public BatchEntry Header;
            public AppearanceValues Values;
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
