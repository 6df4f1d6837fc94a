/*
 * Bridges a Bluetooth session to a 500-series gauge. A background task keeps pumping a shared raw
 * comms layer, and each Link builds a remote-variable channel and a batch channel on top of it.
 * Named remote variables (PC_COMMS, LAST_RDG, C_BUILD_TYPE) are looked up in a list fetched on the
 * first Link, so Link must run before any variable-based call. Live readings and stored batch
 * entries arrive as packed byte records that are unpacked into structs, and their thickness values
 * are scaled by 1000. ProcessEntry is called in a loop with a ReadingProgress that carries state
 * from one chunk to the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Extensions;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Portable;
using TalriZa.Services;

namespace TalriZa.Services
{
    public class Gauge500Interface : IDisposable
    {
        private enum Substrate : byte
        {
            Unused,
            Concrete,
            Wood,
            Plastic,
            Metal,
            Unknown1,
            Unknown2,
            Unknown3
        }

        private enum Unit : byte
        {
            MM,
            Inch,
            MPerS,
            InchPerMicrosecond
        }

        /// <summary>
        /// Milliseconds that EndComms waits for the pump task after cancelling it; once this
        /// passes, disposal continues whether or not the task has stopped.
        /// </summary>
        private const int CancelCommsTimeout = 3000;

        /// <summary>
        /// FromGaugeFloat and IsGaugeValueEnabled treat values above MaxFloatCheck or below
        /// MinFloatCheck as markers rather than measurements.
        /// </summary>
        private const float MaxFloatCheck = 3.39E+37f;
        private const float MinFloat = -3.39E+38f;
        private const float MinFloatCheck = -3.39E+37f;


        /// <summary>
        /// Both channel fields stay null until the first Link, so CloseLink and every variable or
        /// batch call before then throws NullReferenceException.
        /// </summary>
        private MablethorpeBatchComms _batchComms;
        private Task _commsTask;
        private bool _disposed;
        private MablethorpeRawComms _raw;
        private MablethorpeRemoteComms _remoteComms;
        private CancellationTokenSource _ts;
        /// <summary>
        /// Fetched only on the first Link and kept for every later Link; each lookup finds a
        /// variable by exact name.
        /// </summary>
        private List<MablethorpeVariable> _variables;

        public Gauge500Interface(IBluetoothSession session)
        {
            // One raw layer is created here and shared by every channel pair that Link creates;
            // StartComms begins pumping it at once, before any Link.
            _raw = new MablethorpeRawComms(session);
            StartComms();
        }

        ~Gauge500Interface()
        {
            Dispose(false);
        }

        /// <summary>
        /// Closes the batch channel first, then the remote channel; both objects stay assigned
        /// until the next Link replaces them.
        /// </summary>
        public void CloseLink()
        {
            _batchComms.CloseLink();
            _remoteComms.CloseLink();
        }

        /// <summary>
        /// PC_COMMS is written only when it is not already 0, but LAST_RDG is always set to 1.
        /// </summary>
        public void DisableBatching()
        {
            // Turn off batching comms as we're done, then check it's gone
            var variable = _variables.Find(x => x.Name == "PC_COMMS");
            if (Convert.ToInt32(_remoteComms.GetVariable(variable)) != 0)
                _remoteComms.SetVariable(variable, 0);

            // Cancel any currently active live reading
            variable = _variables.Find(x => x.Name == "LAST_RDG");
            _remoteComms.SetVariable(variable, 1);
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Counterpart of DisableBatching: PC_COMMS is written with 1 only when it currently holds
        /// a different value.
        /// </summary>
        public void EnableBatching()
        {
            // Set PC Comms to gauge so there are no user distractions
            var variable = _variables.Find(x => x.Name == "PC_COMMS");
            if (Convert.ToInt32(_remoteComms.GetVariable(variable)) != 1)
                _remoteComms.SetVariable(variable, 1);
        }

        public List<MablethorpeBatchDescriptor> GetBatchList()
        {
            return _batchComms.GetBatchList();
        }

        public Gauge500Builds GetBuild()
        {
            var variable = _variables.Find(x => x.Name == "C_BUILD_TYPE");
            // Example: a raw short of -2 becomes -2 as a long, and -2 & 0xFFFF gives 65534.
            var data = _remoteComms.GetVariable(variable);
            // Any number is cast, including values with no Gauge500Builds member; a 2-byte code
            // arrives as a signed short, so it is taken back to its 16 bits.
            return (Gauge500Builds)(Convert.ToInt64(data) & 0xFFFF);
        }

        /// <summary>
        /// LAST_RDG holds zero or more LiveReading records back to back. An empty array returns
        /// false with values set to null, and the caller then sleeps before polling again.
        /// </summary>
        public bool GetLiveReading(out List<double[]> values)
        {
            var variable = _variables.Find(x => x.Name == "LAST_RDG");
            var readingData = (byte[]) _remoteComms.GetVariable(variable);
            if (readingData.Length > 0)
            {
                // The record size is taken from LiveReading's marshalled layout, so changing its
                // fields changes how the array is stepped through.
                var length = Marshal.SizeOf(typeof(LiveReading));
                var buffer = new byte[length];
                values = new List<double[]>();
                for (var i = 0; i < readingData.Length; i += length)
                {
                    // One buffer is reused for every record; each struct is unpacked before the
                    // next copy overwrites the buffer.
                    Array.Copy(readingData, i, buffer, 0, length);
                    var data = buffer.BytesToStructure<LiveReading>();
                    // Output order is Reading, ScanMin, ScanMax, although the struct stores
                    // ScanMax before ScanMin. Scaling happens before the range check: a gauge
                    // value of 0.25 becomes 250, while 3.4E+34 becomes 3.4E+37, which is above
                    // MaxFloatCheck and so becomes NaN.
                    var reading = new[]
                    {
                        // For that extra sense of danger there are two heritage readings (integers) when
                        // there is a floating point (scanning_mode) and the floating point is used! Shadow
                        // this to the outside world.
                        FromGaugeFloat(data.Reading * 1000),
                        FromGaugeFloat(data.ScanMin * 1000),
                        FromGaugeFloat(data.ScanMax * 1000)
                    };
                    values.Add(reading);
                }

                return true;
            }

            values = null;
            return false;
        }

        /// <summary>
        /// New channel objects are created on every call, as channel 0 for remote variables and
        /// channel 1 for batches, over the same raw layer. Gauge500 calls this at the start of live
        /// reading and in StartBatching.
        /// </summary>
        public void Link()
        {
            _remoteComms = new MablethorpeRemoteComms(_raw, 0);
            _remoteComms.Link();

            _batchComms = new MablethorpeBatchComms(_raw, 1);
            _batchComms.Link();

            if (_variables == null)
                _variables = _remoteComms.GetVariables();
        }

        /// <summary>
        /// Returns true after handling a chunk and false once no entries come back, so the caller
        /// repeats the call until false. Calibration entries set the batch's calibration and
        /// limits. Reading entries are added only after some calibration entry has been seen with
        /// this progress object. Any other first marker byte is ignored.
        /// </summary>
        public bool ProcessEntry(ushort batchNumber, ReadingProgress progress,
            DryFilmThicknessBatch batch)
        {
            List<byte[]> data;
            if (progress.FirstEntry)
            {
                _batchComms.Open(batchNumber);
                data = _batchComms.GetFirstEntries();
                progress.FirstEntry = false;
                // Columns start empty and are added per reading by UpdateColumnsForReading, so
                // only columns that hold data become visible.
                batch.VisibleColumns = new string[0];
            }
            else
            {
                data = _batchComms.GetNextEntries();
            }

            // A null or empty chunk ends the loop; on the first call this means the slot holds no
            // entries.
            if (data == null || data.Count == 0)
                return false;

            foreach (var e in data)
            {
                // Every entry starts with the BatchEntry header, so it is read as a header first.
                // Marker[0] of 0xA5 (active) or 0x05 (deleted with tag) together with bit 0x02 in
                // Marker[1] marks a calibration entry.
                var entry = e.BytesToStructure<BatchEntry>();

                // If this is a calibration entry we don't have to read the full readings
                if (entry.Marker[0] == BatchEntry.BatchEntryActive || entry.Marker[0] == BatchEntry.BatchEntryDeletedWithTag)
                    if ((entry.Marker[1] & BatchEntry.BatchCalibrationEntryBit) != 0)
                    {
                        var calibration = e.BytesToStructure<CalibrationEntry>();
                        // Gauge times count seconds from 1970 and are treated as local time, not
                        // UTC.
                        var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
                        time = time.AddSeconds(calibration.CalibrationTime);

                        var calibrationSide0 = default(ThicknessBatch.CalibrationInfo);
                        calibrationSide0.CalibrationType = ThicknessBatchCalibrationType.Ultrasonic;
                        calibrationSide0.Enabled = true;
                        calibrationSide0.Date = time;
                        calibrationSide0.Velocity = calibration.Velocity;
                        calibrationSide0.Material = "";

                        // A CalType byte outside the enum matches no case, so CalibrationMethod
                        // keeps whatever value it had before.
                        switch ((CalibrationMethods) calibration.CalType)
                        {
                            case CalibrationMethods.Factory:
                                batch.CalibrationMethod = ThicknessBatchCalibrationMethods.Factory;
                                calibrationSide0.IsFactory = true;
                                break;

                            case CalibrationMethods.Material:
                                batch.CalibrationMethod = ThicknessBatchCalibrationMethods.CoatingMaterial;
                                calibrationSide0.Material = ProcessMaterialName(calibration.MaterialName).Trim();
                                break;

                            case CalibrationMethods.ZeroSet:
                            case CalibrationMethods.ZeroSetRemote:
                                batch.CalibrationMethod = ThicknessBatchCalibrationMethods.Zero;
                                break;

                            case CalibrationMethods.Velocity:
                                batch.CalibrationMethod = ThicknessBatchCalibrationMethods.Velocity;
                                break;

                            case CalibrationMethods.TwoPoint:
                                batch.CalibrationMethod = ThicknessBatchCalibrationMethods.TwoPoint;
                                // Point thicknesses are copied unscaled, unlike the limits and
                                // readings, which are multiplied by 1000.
                                calibrationSide0.Point1 = calibration.P1Thk;
                                calibrationSide0.Point2 = calibration.P2Thk;
                                break;

                            case CalibrationMethods.SinglePoint:
                                batch.CalibrationMethod = ThicknessBatchCalibrationMethods.OnePoint;
                                calibrationSide0.Point1 = calibration.P1Thk;
                                break;

                            case CalibrationMethods.ReferenceThickness:
                                batch.CalibrationMethod = ThicknessBatchCalibrationMethods.None;
                                break;
                        }

                        batch.CalibrationInfoSide0 = calibrationSide0;
                        // Stored so that later reading entries, in this chunk and in later ones,
                        // are accepted; a newer calibration entry replaces it.
                        progress.CalibrationEntry = calibration;

                        // Each limit is enabled only when LimitsEnabled is non-zero and that limit
                        // is not NaN. Its value is still stored, times 1000, either way: a low
                        // limit of 0.3 is stored as 300.
                        batch.SetLimitEnabled(0, "LowLimit",
                            (calibration.Limits.LimitsEnabled != 0) &&
                            !double.IsNaN(calibration.Limits.LowLimit));
                        batch.SetLimitValue(0, "LowLimit", calibration.Limits.LowLimit * 1000);
                        batch.SetLimitEnabled(0, "HighLimit",
                            (calibration.Limits.LimitsEnabled != 0) &&
                            !double.IsNaN(calibration.Limits.HighLimit));
                        batch.SetLimitValue(0, "HighLimit", calibration.Limits.HighLimit * 1000);
                        batch.SetLimitEnabled(0, "Nominal",
                            (calibration.Limits.LimitsEnabled != 0) &&
                            !double.IsNaN(calibration.Limits.Nominal));

                        batch.SetLimitValue(0, "Nominal", calibration.Limits.Nominal * 1000);

                        // Skips the reading branch below, because these bytes hold a calibration
                        // record and not a reading.
                        continue;
                    }

                // Process scan readings, do so only if we have a corresponding calibration entry
                if (entry.Marker[0] == BatchEntry.BatchEntryActive || entry.Marker[0] == BatchEntry.BatchEntryDeletedWithTag)
                    if (progress.CalibrationEntry != null)
                    {
                        // The same bytes are reinterpreted as a ReadingEntry. A deleted-with-tag
                        // marker gives GaugeExcluded, and an active marker gives IncludeInStats.
                        var reading = e.BytesToStructure<ReadingEntry>();
                        var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
                        time = time.AddSeconds(reading.Header.Time);

                        // Is the reading included or excluded?
                        var flags = entry.Marker[0] == BatchEntry.BatchEntryDeletedWithTag
                            ? BatchReadingFlags.GaugeExcluded
                            : BatchReadingFlags.IncludeInStats;

                        // Add a new reading and columns as required
                        var batchReading = batch.AddReading(time, new[]
                        {
                            FromGaugeFloat(reading.Reading * 1000),
                            FromGaugeFloat(reading.ScanMin * 1000),
                            FromGaugeFloat(reading.ScanMax * 1000)
                        }, flags);
                        batch.UpdateColumnsForReading(batchReading);
                    }
            }

            return true;
        }

        /// <summary>
        /// Only an explicit Dispose stops the pump task; the finalizer path only sets the flag. Any
        /// further call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing) EndComms();
                _disposed = true;
            }
        }

        private void EndComms()
        {
            if (_ts != null && _commsTask != null)
            {
                _ts.Cancel();
                _commsTask.Wait(CancelCommsTimeout);
                _commsTask.Dispose();
                _commsTask = null;
                _ts.Dispose();
                _ts = null;
            }
        }

        /// <summary>
        /// Example: -5E+37 is below MinFloatCheck and returns NaN, so the value is hidden on
        /// graphs; 12.5 returns 12.5 unchanged.
        /// </summary>
        private double FromGaugeFloat(float value)
        {
            // Too small / big are used to signify disabled limits, use NaN to hide on graphs
            if (value < MinFloatCheck || value > MaxFloatCheck)
                return double.NaN;

            var ret = (double) value;

            return ret;
        }

        /// <summary>
        /// True only for a value that is not NaN and lies within the two check thresholds,
        /// inclusive.
        /// </summary>
        private bool IsGaugeValueEnabled(float value)
        {
            return
                !double.IsNaN(value) &&
                !(value < MinFloatCheck) &&
                !(value > MaxFloatCheck);
        }

        /// <summary>
        /// Example: bytes 41 06 03 00 42 00 give "A", then UserMaterial, then "B". After the 0x06,
        /// i += 2 plus the loop step skip the next two bytes, and the zero byte ends the string.
        /// Bytes 32–254 become chars; 255 and other control bytes are dropped. Without a zero byte,
        /// all 16 bytes are scanned.
        /// </summary>
        private string ProcessMaterialName(byte[] materialName)
        {
            var ret = "";

            for (var i = 0; i < materialName.Length; i++)
            {
                // Null end of string
                if (materialName[i] == 0)
                    break;

                // Uses 0x06 for user coatings, has three bytes but last two are 0. First is user coating number.
                if (materialName[i] == 6)
                {
                    ret += AppResources.UserMaterial;
                    i += 2;
                }
                // If it's above the control characters (which otherwise have no text representation) append it as ASCII
                else if (materialName[i] >= 32 && materialName[i] < 255)
                {
                    ret += ((char) materialName[i]).ToString();
                }
            }

            return ret;
        }

        /// <summary>
        /// Calls Process every 2 ms until cancellation or until Process returns false; any
        /// exception is logged and ends the loop.
        /// </summary>
        private void StartComms()
        {
            _ts = new CancellationTokenSource();
            var ct = _ts.Token;

            _commsTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    while (!_ts.IsCancellationRequested && _raw.Process())
                    {
                        Thread.Sleep(2);
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Log(e.ToString());
                }
            }, ct, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        #region Nested type: BatchEntry

        /// <summary>
        /// An 8-byte header with no padding: two marker bytes, a ushort index and a uint time. It
        /// is the shared prefix of CalibrationEntry and ReadingEntry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BatchEntry
        {
            /// <summary>
            /// ProcessEntry tests only Active and DeletedWithTag in Marker[0], and only the
            /// calibration bit in Marker[1]; entries with any other first marker add nothing.
            /// </summary>
            public const byte BatchEntryActive = 0xA5;
            public const byte BatchEntryPostCalBit = 0x01;
            public const byte BatchEntryReopenedBit = 0x04;
            public const byte BatchCalibrationEntryBit = 0x02;
            public const byte BatchEntryBatch = 0xBB;
            public const byte BatchEntryDeletedWithTag = 0x05;
            public const byte BatchEntryBlank = 0xFF;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] Marker;

            public ushort Index;

            public uint Time;
        }

        #endregion

        #region Nested type: CalibrationEntry

        /// <summary>
        /// Fields are packed with no padding, so the order and fixed array sizes must match the
        /// gauge's record byte for byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CalibrationEntry
        {
            public BatchEntry Header;

            public Limits Limits;

            public byte ReadingMode;
            public byte EchoMode;
            public byte MeasurementMode;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] SerialNo;

            public uint CalibrationTime;
            public uint VerificationDate;

            public uint ProbeType;
            public int ProbeDelay;

            public byte CalType;
            public byte MatUIndex;
            public int P1Thk, P1Time;
            public int P2Thk, P2Time;

            public ushort Velocity;

            public uint Status;

            public byte NextCal;
            public byte Pad;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] TransducerSize;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] TransducerFrequency;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] TransducerDelayLine;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] MaterialName;
        }

        #endregion

        #region Nested type: CalibrationMethods

        /// <summary>
        /// Members take the values 0–7 in declaration order, and the CalType byte is matched
        /// against them, so reordering them changes the mapping.
        /// </summary>
        private enum CalibrationMethods
        {
            ZeroSet,
            ZeroSetRemote,
            Velocity,
            Material,
            SinglePoint,
            TwoPoint,
            ReferenceThickness,
            Factory,
        }

        #endregion

        #region Nested type: Limits

        /// <summary>
        /// A single LimitsEnabled byte applies to all three limits; a NaN limit stays disabled even
        /// when the flag is set.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Limits
        {
            public SafeMarshalFloat HighLimit;
            public SafeMarshalFloat LowLimit;
            public SafeMarshalFloat Nominal;
            public byte LimitsEnabled;
        }

        #endregion

        #region Nested type: LiveReading

        /// <summary>
        /// Same layout as ReadingEntry without its header, which is why LAST_RDG can be split into
        /// records of this size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LiveReading
        {
            public SafeMarshalFloat Reading;
            public SafeMarshalFloat ScanMax;

            public SafeMarshalFloat ScanMin;

            public byte MeasurementMode;
            public ushort Stability;

            public ushort Status;

            public byte Spare;
        }

        #endregion

        #region Nested type: ReadingEntry

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ReadingEntry
        {
            public BatchEntry Header;

            public SafeMarshalFloat Reading;
            public SafeMarshalFloat ScanMax;

            public SafeMarshalFloat ScanMin;

            public byte MeasurementMode;
            public ushort Stability;

            public ushort Status;

            public byte Spare;
        }

        #endregion

        #region Nested type: ReadingProgress

        /// <summary>
        /// DownloadBatchesTo creates one of these per slot. A sub-batch's readings are therefore
        /// kept only if its own slot has a calibration entry before them.
        /// </summary>
        public class ReadingProgress
        {
            /// <summary>
            /// Null until a calibration entry is seen; while it is null, reading entries are
            /// skipped.
            /// </summary>
            public CalibrationEntry? CalibrationEntry { get; set; }

            /// <summary>
            /// True until the first ProcessEntry call, which opens the slot and fetches the first
            /// entries.
            /// </summary>
            public bool FirstEntry { get; set; } = true;
        }

        #endregion
    }
}
