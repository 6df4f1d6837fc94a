using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// What the Mablethorpe gauge interfaces (130MK2, 480, 510, MTG) share, as Gauge130MK1Interface
    /// and Gauge500Interface do it: the raw comms pumped every 2 ms on a task from construction to
    /// Dispose, remote-control variables on slot 0 and batch transfer on slot 1, both opened by Link.
    ///
    /// Variables used by every gauge of the family (names are looked up in the list the gauge
    /// sends for "*" on the first Link):
    ///   PC_COMMS      integer, 1 byte: 1 puts the gauge in batch-transfer mode, 0 leaves it.
    ///   C_BUILD_TYPE  integer, 2 or 4 bytes: the build code (the Gauge*Builds enums).
    ///
    /// Batch entries (GetFirstEntries/GetNextEntries) start with the 8-byte BatchEntry header;
    /// data entries (GetFirstDataEntries/GetNextDataEntries) are DataEntry records that give the
    /// time of each entry index, for builds that leave the time out of the entries themselves.
    /// Times are seconds since 1970-01-01 00:00 local time; 0 and 0xFFFFFFFF mean "no time".
    /// Floats beyond ±3.39e37 mean "no value" and become NaN.
    ///
    /// On the wire (MablethorpeRawComms): the gauge answers a link request (slot byte, SYN
    /// override 0x1A, protocol byte, ETB 0x17) with slot byte, ACK 0x06, ETB; it acknowledges
    /// every app message with slot byte, ACK, the message's sequence byte, ETB; it sends a message
    /// as slot byte, SOH 0x01, sequence, STX 0x02, payload, ETB, without ETX (an ETX would reach
    /// the layers above as a trailing payload byte). Bytes below 0x20 and from 0x80 up are
    /// escaped with SI 0x0F / SO 0x0E as MablethorpeRawComms.WriteSIByte does. Each message's
    /// payload starts with its MablethorpeMessageId as a little-endian uint16. A batch entries
    /// reply is: id, entry count uint16, then per entry a length uint16 and its bytes; a "next"
    /// request past the last entry is answered with a count of 0.
    /// </summary>
    public abstract class MablethorpeGaugeInterface : IDisposable
    {
        /// <summary>
        /// Remote-control variables and batch transfer each have their own slot on the one link.
        /// </summary>
        protected const byte RemoteSlot = 0;
        protected const byte BatchSlot = 1;

        /// <summary>
        /// Time of a variable request; live polls use shorter ones.
        /// </summary>
        protected const int VariableTimeout = 10000;

        private const int CancelCommsTimeout = 3000;
        private const float MaxFloatCheck = 3.39e+37f;
        private const float MinFloatCheck = -3.39e+37f;

        private MablethorpeBatchComms _batchComms;
        private Task _commsTask;
        private bool _disposed;
        private MablethorpeRawComms _raw;
        private MablethorpeRemoteComms _remoteComms;
        private CancellationTokenSource _ts;
        private List<MablethorpeVariable> _variables;

        protected MablethorpeGaugeInterface(IBluetoothSession session)
        {
            _raw = new MablethorpeRawComms(session);

            StartComms();
        }

        ~MablethorpeGaugeInterface()
        {
            Dispose(false);
        }

        protected MablethorpeBatchComms BatchComms
        {
            get
            {
                if (_batchComms == null)
                {
                    throw new InvalidOperationException("Not linked");
                }

                return _batchComms;
            }
        }

        protected MablethorpeRemoteComms RemoteComms
        {
            get
            {
                if (_remoteComms == null)
                {
                    throw new InvalidOperationException("Not linked");
                }

                return _remoteComms;
            }
        }

        public void CloseLink()
        {
            // Both slots are asked to close even if the first close times out; the first failure
            // is reported afterwards.
            Exception failure = null;

            try
            {
                _batchComms?.CloseLink();
            }
            catch (Exception e)
            {
                failure = e;
            }

            try
            {
                _remoteComms?.CloseLink();
            }
            catch (Exception e)
            {
                failure = failure ?? e;
            }

            _batchComms = null;
            _remoteComms = null;

            if (failure != null)
            {
                throw failure;
            }
        }

        public virtual void DisableBatching()
        {
            // Written only when it differs, like the 130MK1 and 500.
            if (GetIntegerVariable("PC_COMMS") != 0)
            {
                RemoteComms.SetVariable(FindVariable("PC_COMMS"), 0, VariableTimeout);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void EnableBatching()
        {
            if (GetIntegerVariable("PC_COMMS") != 1)
            {
                RemoteComms.SetVariable(FindVariable("PC_COMMS"), 1, VariableTimeout);
            }
        }

        public List<MablethorpeBatchDescriptor> GetBatchList()
        {
            return BatchComms.GetBatchList() ?? new List<MablethorpeBatchDescriptor>();
        }

        public void Link()
        {
            // Fresh slot objects on every link; the variable list is fetched once and reused.
            _remoteComms = new MablethorpeRemoteComms(_raw, RemoteSlot);
            _remoteComms.Link();

            _batchComms = new MablethorpeBatchComms(_raw, BatchSlot);
            _batchComms.Link();

            if (_variables == null)
            {
                var variables = _remoteComms.GetVariables();

                if (variables == null)
                {
                    throw new Exception("Gauge sent no variable list");
                }

                _variables = variables;
            }
        }

        protected static DateTime? FromGaugeTime(uint seconds)
        {
            if (seconds == 0 || seconds == 0xFFFFFFFF)
            {
                return null;
            }

            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local).AddSeconds(seconds);
        }

        protected static double FromGaugeFloat(float value)
        {
            if (float.IsNaN(value) || value < MinFloatCheck || value > MaxFloatCheck)
            {
                return double.NaN;
            }

            return value;
        }

        protected static bool IsGaugeValueEnabled(float value)
        {
            return !float.IsNaN(value) && value >= MinFloatCheck && value <= MaxFloatCheck;
        }

        protected MablethorpeVariable FindVariable(string name)
        {
            if (_variables == null)
            {
                throw new InvalidOperationException("Not linked");
            }

            var variable = _variables.Find(x => x.Name == name);

            if (variable == null)
            {
                throw new Exception($"Gauge has no variable {name}");
            }

            return variable;
        }

        protected uint GetBuildCode()
        {
            var value = GetVariable("C_BUILD_TYPE");

            if (value == null)
            {
                throw new Exception("Gauge sent no build type");
            }

            // A 2-byte integer arrives as a signed short, so codes from 0x8000 up come in
            // negative; the low 16 bits are the code.
            return (uint)(Convert.ToInt64(value) & 0xFFFF);
        }

        /// <summary>
        /// Null when the gauge answered with another format or too few bytes.
        /// </summary>
        protected byte[] GetByteArrayVariable(string name, int timeout = VariableTimeout)
        {
            return GetVariable(name, timeout) as byte[];
        }

        protected int GetIntegerVariable(string name, int timeout = VariableTimeout)
        {
            var value = GetVariable(name, timeout);

            if (value == null)
            {
                throw new Exception($"Gauge sent no value for {name}");
            }

            return Convert.ToInt32(value);
        }

        protected object GetVariable(string name, int timeout = VariableTimeout)
        {
            return RemoteComms.GetVariable(FindVariable(name), timeout);
        }

        /// <summary>
        /// Reads the next block of data entries of a slot; the first call of a progress opens the
        /// slot. Null or empty means the slot has no more.
        /// </summary>
        protected List<byte[]> ReadDataEntries(ushort batchNumber, MablethorpeEntryProgress progress)
        {
            if (progress.FirstDataEntry)
            {
                BatchComms.Open(batchNumber);
                progress.FirstDataEntry = false;

                return BatchComms.GetFirstDataEntries();
            }

            return BatchComms.GetNextDataEntries();
        }

        /// <summary>
        /// Reads the next block of entries of a slot; the first call of a progress opens the slot
        /// (again, when data entries were read before). Null or empty means the slot has no more.
        /// </summary>
        protected List<byte[]> ReadEntries(ushort batchNumber, MablethorpeEntryProgress progress)
        {
            if (progress.FirstEntry)
            {
                BatchComms.Open(batchNumber);
                progress.FirstEntry = false;

                return BatchComms.GetFirstEntries();
            }

            return BatchComms.GetNextEntries();
        }

        /// <summary>
        /// Stores the time of every DataEntry record of a block in the progress. False once the
        /// slot has no more data entries.
        /// </summary>
        protected bool ReadEntryTimes(ushort batchNumber, MablethorpeEntryProgress progress)
        {
            var data = ReadDataEntries(batchNumber, progress);

            if (data == null || data.Count == 0)
            {
                return false;
            }

            foreach (var item in data)
            {
                if (item.Length < Marshal.SizeOf<DataEntry>())
                {
                    continue;
                }

                var entry = item.BytesToStructure<DataEntry>();
                var time = FromGaugeTime(entry.Time);

                if (time.HasValue)
                {
                    progress.EntryTimes[entry.Index] = time.Value;
                }
            }

            return true;
        }

        /// <summary>
        /// The entry's own time, else the time its data entry gave, else null.
        /// </summary>
        protected static DateTime? TimeOfEntry(BatchEntry header, MablethorpeEntryProgress progress)
        {
            var time = FromGaugeTime(header.Time);

            if (time.HasValue)
            {
                return time;
            }

            if (progress.EntryTimes.TryGetValue(header.Index, out var dataTime))
            {
                return dataTime;
            }

            return null;
        }

        protected void SetVariable(string name, int value, int timeout = VariableTimeout)
        {
            RemoteComms.SetVariable(FindVariable(name), value, timeout);
        }

        protected void SetVariable(string name, byte[] value, int timeout = VariableTimeout)
        {
            RemoteComms.SetVariable(FindVariable(name), value, timeout);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    EndComms();
                }

                _disposed = true;
            }
        }

        private void EndComms()
        {
            if (_ts != null && _commsTask != null)
            {
                _ts.Cancel();
                _commsTask.Wait(CancelCommsTimeout);
                _commsTask = null;
                _ts.Dispose();
                _ts = null;
            }
        }

        private void StartComms()
        {
            _ts = new CancellationTokenSource();
            var ct = _ts.Token;

            _commsTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    // Stops on cancel or when the session reports it is no longer connected.
                    while (!ct.IsCancellationRequested && _raw.Process())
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

        /// <summary>
        /// Header of every batch entry (8 bytes): Marker[0] is the entry state, Marker[1] holds
        /// flag bits, then the entry index and its time.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BatchEntry
        {
            public const byte BatchEntryActive = 0xA5;
            public const byte BatchEntryPostCalBit = 0x01;
            public const byte BatchCalibrationEntryBit = 0x02;
            public const byte BatchEntryReopenedBit = 0x04;
            public const byte BatchEntryBatch = 0xBB;
            public const byte BatchEntryDeletedWithTag = 0x05;
            public const byte BatchEntryBlank = 0xFF;

            public byte Marker0;
            public byte Marker1;
            public ushort Index;
            public uint Time;

            /// <summary>
            /// Active or deleted-with-tag; blank and batch markers carry no data.
            /// </summary>
            public bool IsUsed
            {
                get { return Marker0 == BatchEntryActive || Marker0 == BatchEntryDeletedWithTag; }
            }

            public bool IsCalibration
            {
                get { return IsUsed && (Marker1 & BatchCalibrationEntryBit) != 0; }
            }

            public bool IsDeleted
            {
                get { return Marker0 == BatchEntryDeletedWithTag; }
            }

            public BatchReadingFlags ReadingFlags
            {
                get { return IsDeleted ? BatchReadingFlags.GaugeExcluded : BatchReadingFlags.IncludeInStats; }
            }
        }

        /// <summary>
        /// One data entry (6 bytes): the time of the batch entry with this index.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DataEntry
        {
            public ushort Index;
            public uint Time;
        }
    }

    /// <summary>
    /// Progress through one slot: whether the slot still has to be opened for its data entries and
    /// for its entries, and the entry times the data entries gave.
    /// </summary>
    public class MablethorpeEntryProgress
    {
        public Dictionary<ushort, DateTime> EntryTimes { get; } = new Dictionary<ushort, DateTime>();

        public bool FirstDataEntry { get; set; } = true;

        public bool FirstEntry { get; set; } = true;
    }
}
