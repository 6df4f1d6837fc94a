using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// Protocol of the 510 pull-off adhesion gauge over the Mablethorpe layers (see
    /// MablethorpeGaugeInterface for link, slots, PC_COMMS, C_BUILD_TYPE, entry header, data
    /// entries and times). Multi-byte values are little-endian; pressures are IEEE floats in MPa.
    ///
    /// Variables:
    ///   MEAS_STATE     integer, 1 byte: the MeasurementState.
    ///   MEAS_CTRL      integer, 1 byte: writing 1 starts a pull, 0 stops it.
    ///   LIVE_SETTINGS  byte array, 15 bytes (LiveSettings): limit enabled byte, limit uint32
    ///                  (MPa x 1e6), target rate uint32 (MPa/s x 1e6), hold time uint32 (ms),
    ///                  dolly size byte (AdhesionBatchDollySize), pull to max byte.
    ///   PULL_POINTS    byte array: state byte (MeasurementState), spare byte, count uint16, then
    ///                  that many float pressures logged since the last read (NaN = no sample);
    ///                  reading it clears them.
    ///   LAST_RDG       byte array, 8 bytes: pressure float (NaN while there is no result),
    ///                  status uint16 (AdhesionBatchReading.ReadingStatus* bits), duration uint16
    ///                  (hundredths of a second).
    ///   SAVE_RDG       integer, 1 byte: the SaveReadingState; the app writes Accept or Decline.
    ///
    /// Batch entries:
    ///   settings entry (Marker1 bit 0x02): header (8), LiveSettings (15); sets the batch's dolly
    ///   size, target rate, hold time, pull-to and low limit for the readings after it.
    ///   reading entry: header (8), status uint16, pressure float, duration uint16, reading rate
    ///   byte (AdhesionBatchReadingRate), spare byte, point count uint16, then the plot points
    ///   (floats, MPa).
    ///   plot entry (Marker1 bit 0x08): header (8) with the index of its reading, point count
    ///   uint16, then more plot points of that reading, for curves too long for one entry.
    /// </summary>
    public class Gauge510Interface : MablethorpeGaugeInterface
    {
        /// <summary>
        /// Marker1 bit of an entry that continues the plot of the reading with its index.
        /// </summary>
        public const byte BatchEntryPlotBit = 0x08;

        public Gauge510Interface(IBluetoothSession session)
            : base(session)
        {
        }

        public enum MeasurementState : byte
        {
            Idle = 0,
            Starting = 1,
            Running = 2,
            Holding = 3,
            Releasing = 4,
            Rewinding = 5,
            Suspended = 6,
            Complete = 7,
            Error = 8
        }

        /// <summary>
        /// The gauge's "save this reading?" question: Pending while it is asked, Accept or Decline
        /// once answered on the gauge or by the app.
        /// </summary>
        public enum SaveReadingState : byte
        {
            None = 0,
            Pending = 1,
            Accept = 2,
            Decline = 3
        }

        public Gauge510Builds GetBuild()
        {
            return (Gauge510Builds)GetBuildCode();
        }

        public MeasurementState GetCurrentState()
        {
            return (MeasurementState)GetIntegerVariable("MEAS_STATE");
        }

        public LiveReading GetLiveReading()
        {
            var data = GetByteArrayVariable("LAST_RDG");

            if (data == null || data.Length < 8)
            {
                return new LiveReading { Value = float.NaN };
            }

            return new LiveReading
            {
                Value = (float)FromGaugeFloat(BitConverter.ToSingle(data, 0)),
                Status = BitConverter.ToUInt16(data, 4),
                Duration = BitConverter.ToUInt16(data, 6)
            };
        }

        public SaveReadingState GetLiveReadingQuestionState()
        {
            return (SaveReadingState)GetIntegerVariable("SAVE_RDG");
        }

        public LiveSettings GetLiveSettings()
        {
            var data = GetByteArrayVariable("LIVE_SETTINGS");

            if (data == null || data.Length < Marshal.SizeOf<LiveSettings>())
            {
                throw new Exception("Gauge sent no live settings");
            }

            return data.BytesToStructure<LiveSettings>();
        }

        public PullPoints GetPoints()
        {
            var data = GetByteArrayVariable("PULL_POINTS");

            if (data == null || data.Length < 4)
            {
                throw new Exception("Gauge sent no pull points");
            }

            var count = Math.Min(BitConverter.ToUInt16(data, 2), (data.Length - 4) / sizeof(float));
            var points = new PullPoint[count];

            for (var i = 0; i < count; i++)
            {
                points[i].Log = BitConverter.ToSingle(data, 4 + i * sizeof(float));
            }

            return new PullPoints
            {
                MeasurementState = (MeasurementState)data[0],
                Points = points
            };
        }

        /// <summary>
        /// Reads one block of the slot's data entries into the progress; false once there are no
        /// more.
        /// </summary>
        public bool ProcessDataEntry(ushort batchNumber, ReadingProgress progress)
        {
            return ReadEntryTimes(batchNumber, progress);
        }

        /// <summary>
        /// Reads one block of entries into the batch; false once the slot has no more, after the
        /// last reading has been added.
        /// </summary>
        public bool ProcessEntry(ushort batchNumber, ReadingProgress progress, AdhesionBatch batch)
        {
            if (progress.FirstEntry)
            {
                batch.VisibleColumns = new string[0];
            }

            var data = ReadEntries(batchNumber, progress);

            if (data == null || data.Count == 0)
            {
                // A reading's plot may go on in the following entries, so it is only added once
                // the next reading starts or the slot ends.
                AddPendingReading(progress, batch);
                return false;
            }

            var readingSize = Marshal.SizeOf<ReadingEntry>();

            foreach (var item in data)
            {
                var header = item.BytesToStructure<BatchEntry>();

                if (!header.IsUsed)
                {
                    continue;
                }

                if (header.IsCalibration)
                {
                    AddPendingReading(progress, batch);
                    ApplySettings(item.BytesToStructure<SettingsEntry>().Settings, batch);
                    continue;
                }

                if ((header.Marker1 & BatchEntryPlotBit) != 0)
                {
                    if (progress.Pending != null && progress.Pending.Index == header.Index && item.Length >= 10)
                    {
                        ReadPoints(item, 10, BitConverter.ToUInt16(item, 8), progress.Pending.Points);
                    }

                    continue;
                }

                AddPendingReading(progress, batch);

                var entry = item.BytesToStructure<ReadingEntry>();
                var pending = new PendingReading
                {
                    Index = header.Index,
                    Time = TimeOfEntry(header, progress),
                    Flags = header.ReadingFlags,
                    Result = entry.ReadingResult,
                    Pressure = FromGaugeFloat(entry.Pressure),
                    Duration = entry.Duration,
                    Rate = (AdhesionBatchReadingRate)entry.ReadingRate
                };

                ReadPoints(item, readingSize, entry.PlotCount, pending.Points);
                progress.Pending = pending;
            }

            return true;
        }

        public void SetLiveReadingQuestionState(SaveReadingState state)
        {
            SetVariable("SAVE_RDG", (int)state);
        }

        public void SetLiveSettings(LiveSettings settings)
        {
            SetVariable("LIVE_SETTINGS", MarshalHelper.StructureToBytes(settings));
        }

        public void StartMeasurement()
        {
            SetVariable("MEAS_CTRL", 1);
        }

        public void StopMeasurement()
        {
            SetVariable("MEAS_CTRL", 0);
        }

        private static void AddPendingReading(ReadingProgress progress, AdhesionBatch batch)
        {
            var pending = progress.Pending;

            if (pending == null)
            {
                return;
            }

            progress.Pending = null;

            var reading = (AdhesionBatchReading)batch.AllocateReading(pending.Flags);
            reading.HasTime = pending.Time.HasValue;

            if (pending.Time.HasValue)
            {
                reading.Time = pending.Time.Value;
            }

            reading.ReadingRate = pending.Rate;
            reading.SetPlotPoints(pending.Points.ToArray());
            reading.Pressure = pending.Pressure;
            reading.Duration = pending.Duration / 100.0;
            reading.ReadingResult = pending.Result;

            batch.AddReading(reading, true);
            batch.UpdateColumnsForReading(reading);
        }

        private static void ApplySettings(LiveSettings settings, AdhesionBatch batch)
        {
            if (Enum.IsDefined(typeof(AdhesionBatchDollySize), settings.DollySize))
            {
                batch.DollySize = settings.DollySize;
            }

            batch.TargetRate = settings.TargetRate / 1000000.0;
            batch.HoldTime = settings.HoldTime / 1000.0;
            batch.PullToMax = settings.PullToMax != 0;
            batch.SetLimitEnabled(0, "LowLimit", settings.LimitEnabled != 0);
            batch.SetLimitValue(0, "LowLimit", settings.Limit / 1000000.0);
        }

        private static void ReadPoints(byte[] item, int offset, int count, List<float> points)
        {
            count = Math.Min(count, Math.Max(0, (item.Length - offset) / sizeof(float)));

            for (var i = 0; i < count; i++)
            {
                points.Add(BitConverter.ToSingle(item, offset + i * sizeof(float)));
            }
        }

        /// <summary>
        /// The result of the last pull: pressure in MPa, status bits and duration in hundredths of
        /// a second.
        /// </summary>
        public struct LiveReading
        {
            public float Value;
            public ushort Status;
            public ushort Duration;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LiveSettings
        {
            public byte LimitEnabled;
            public uint Limit;
            public uint TargetRate;
            public uint HoldTime;
            public AdhesionBatchDollySize DollySize;
            public byte PullToMax;
        }

        public struct PullPoint
        {
            /// <summary>
            /// Pressure logged at this sample, in MPa; NaN for a sample the gauge did not log.
            /// </summary>
            public float Log;
        }

        /// <summary>
        /// Samples logged since the last read, and the state the gauge was in.
        /// </summary>
        public class PullPoints
        {
            public MeasurementState MeasurementState { get; set; }

            public PullPoint[] Points { get; set; } = new PullPoint[0];
        }

        /// <summary>
        /// One per slot, shared by ProcessDataEntry and ProcessEntry of that slot.
        /// </summary>
        public class ReadingProgress : MablethorpeEntryProgress
        {
            internal PendingReading Pending { get; set; }
        }

        internal class PendingReading
        {
            public double Duration;
            public BatchReadingFlags Flags;
            public ushort Index;
            public List<float> Points = new List<float>();
            public double Pressure;
            public AdhesionBatchReadingRate Rate;
            public ushort Result;
            public DateTime? Time;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ReadingEntry
        {
            public BatchEntry Header;
            public ushort ReadingResult;
            public SafeMarshalFloat Pressure;
            public ushort Duration;
            public byte ReadingRate;
            public byte Spare;
            public ushort PlotCount;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct SettingsEntry
        {
            public BatchEntry Header;
            public LiveSettings Settings;
        }
    }
}
