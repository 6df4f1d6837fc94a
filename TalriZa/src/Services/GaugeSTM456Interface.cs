using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// Protocol of the STM456 gauge family (456/4, 224, 311, 324, 415): ASCII commands and packet
    /// replies (framing, ACK/NAK of packets and checksums in GaugeAsciiPacketBuilder and
    /// GaugeAsciiPacketLink).
    ///
    /// Item encodings: decimal numbers as ASCII; floats as 8 hex digits (the IEEE single's bytes,
    /// least significant first); times as a uint32 of seconds since 1970-01-01 00:00 local time in
    /// 8 hex digits, least significant byte first (empty: no time); names as UTF-16 code units,
    /// 4 hex digits each, high byte first; unit codes 0 µm, 1 mm, 2 mils, 3 inches; probe sides
    /// "0" and "1" (empty for a one-sided probe).
    ///
    /// Commands (parameters after the mnemonic) and replies:
    ///   MR          ACK: reading mode.
    ///   MB          Complete packet: build (GaugeSTM456Builds value), serial (ASCII), firmware
    ///               version (ASCII); the gauge is then in batch mode.
    ///   LR          NA when no reading was taken since the last LR, else a Complete packet:
    ///               reading type (GaugeSTM456ScanModeLiveReadingType value), unit code, side,
    ///               then the values (floats): one for a coating gauge; for the 324 one per name
    ///               of LiveReadingColumns324.
    ///   BL          NA when there are no batches, else a Data packet per batch: slot, name,
    ///               reading count, fixed size, previous slot of an automatic split (65535:
    ///               none), type flags (bit 0 fixed); then an empty Complete packet.
    ///   BH slot     Complete packet: name, created time, unit code, low limit enabled (0/1), low
    ///               limit, high limit enabled, high limit, nominal enabled, nominal (floats in
    ///               the batch's unit), calibration method (ThicknessBatchCalibrationMethods
    ///               value), side 0 type, side 1 type (ASCII, empty when the side is not fitted),
    ///               side 0 and side 1 calibration times, probe serial, probe type (ASCII),
    ///               profile standard (GaugeSTM456SurfaceProfileStandards value; profile gauges
    ///               only). NAK for an unknown slot.
    ///   BR slot     The readings, six items each: time, side, flags (decimal, bit 0: deleted on
    ///               the gauge), value, minimum, maximum (floats in the batch's unit; NaN or empty
    ///               when not measured). Items go in Data packets and end with a Complete packet;
    ///               a reading may be split between packets. NA when the slot is empty.
    /// </summary>
    public class GaugeSTM456Interface : IDisposable
    {
        /// <summary>
        /// What each value of a 324 live reading is, in order.
        /// </summary>
        public static readonly string[] LiveReadingColumns324 = { "EST_THICKNESS", "EST_THICKNESS_TESTEX" };

        private const int ReadingFields = 6;
        private const int ReplyTimeout = 3000;

        private BaseUnit _batchUnit = new MicronUnit();
        private GaugeSTM456PacketBuilder _batchListBuilder;
        private bool _disposed;
        private GaugeAsciiPacketLink _link;
        private readonly object _lock = new object();

        public GaugeSTM456Interface(IBluetoothSession session)
        {
            _link = new GaugeAsciiPacketLink(session, ReplyTimeout);
        }

        ~GaugeSTM456Interface()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void ReadBatchHeader(int slot, DryFilmThicknessBatch batch)
        {
            lock (_lock)
            {
                ReadHeader(slot, batch);
            }
        }

        /// <summary>
        /// Reads a surface profile batch's header and gives the columns a reading's value, minimum
        /// and maximum go to (-1 for none).
        /// </summary>
        public void ReadBatchHeader324(int slot, SurfaceProfileBatch batch, out int valueColumn, out int minColumn, out int maxColumn)
        {
            lock (_lock)
            {
                var reply = ReadHeader(slot, batch);
                var standard = GaugeAsciiPacketLink.ParseInt(reply, 16, -1);

                if (Enum.IsDefined(typeof(GaugeSTM456SurfaceProfileStandards), standard)
                    && Enum.TryParse(((GaugeSTM456SurfaceProfileStandards)standard).ToString(), out SurfaceProfileBatchStandards batchStandard))
                {
                    batch.BatchStandard = batchStandard;
                }

                valueColumn = batch.IndexOfDataColumn("THICKNESS");
                minColumn = batch.IndexOfDataColumn("MIN");
                maxColumn = batch.IndexOfDataColumn("MAX");
            }
        }

        /// <summary>
        /// Reads the next item of the list RequestBatchList asked for; false at its end.
        /// </summary>
        public bool ReadBatchItem(GaugeSTM456Batch batch)
        {
            lock (_lock)
            {
                if (_batchListBuilder == null)
                {
                    return false;
                }

                var reply = _link.ReadReply(_batchListBuilder);

                if (reply.Type != Gauge456MK3PacketType.Data)
                {
                    _batchListBuilder = null;

                    if (reply.Type == Gauge456MK3PacketType.Nak)
                    {
                        throw new InvalidOperationException("Gauge refused the batch list");
                    }

                    return false;
                }

                batch.Slot = GaugeAsciiPacketLink.ParseInt(reply, 0, GaugeSTM456Batch.EmptySlot);
                batch.Name = GaugeAsciiPacketLink.ParseUnicode(reply, 1);
                batch.Readings = GaugeAsciiPacketLink.ParseInt(reply, 2);
                batch.FixedReadings = GaugeAsciiPacketLink.ParseInt(reply, 3);
                batch.AutoBatchPreviousSlot = GaugeAsciiPacketLink.ParseInt(reply, 4, GaugeSTM456Batch.EmptySlot);
                batch.IsFixed = (GaugeAsciiPacketLink.ParseInt(reply, 5) & 0x01) != 0;

                return true;
            }
        }

        /// <summary>
        /// The last live reading of a coating gauge, in unit. False when there is none.
        /// </summary>
        public bool ReadReading(out double reading, out string side, out BaseUnit unit, out GaugeSTM456ScanModeLiveReadingType readingType)
        {
            reading = double.NaN;

            if (!ReadLiveReading(out var values, out side, out unit, out readingType) || values.Length == 0)
            {
                return false;
            }

            reading = values[0];

            return true;
        }

        /// <summary>
        /// The last live reading of a 324: one value per name of LiveReadingColumns324, in unit.
        /// False when there is none.
        /// </summary>
        public bool ReadReading324(out double[] values, out string side, out BaseUnit unit, out GaugeSTM456ScanModeLiveReadingType readingType)
        {
            if (!ReadLiveReading(out values, out side, out unit, out readingType) || values.Length == 0)
            {
                return false;
            }

            // The caller names each value by LiveReadingColumns324, so there can be no more.
            if (values.Length > LiveReadingColumns324.Length)
            {
                values = values.Take(LiveReadingColumns324.Length).ToArray();
            }

            return true;
        }

        /// <summary>
        /// Reads one packet of the readings RequestBatchReadings asked for into the batch; false
        /// after the last packet. Readings on side "0" and "1" are counted in side0Count and
        /// side1Count across packets and slots. A reading's value, minimum and maximum go to the
        /// given columns, skipped where a column is -1.
        /// </summary>
        public bool ReadReadingPacket(GaugeSTM456PacketBuilder builder, ThicknessBatch batch, ref int side0Count, ref int side1Count, int valueColumn, int minColumn, int maxColumn)
        {
            lock (_lock)
            {
                var reply = _link.ReadReply(builder);

                if (reply.Type == Gauge456MK3PacketType.Nak)
                {
                    throw new InvalidOperationException("Gauge refused the batch readings");
                }

                if (reply.Type != Gauge456MK3PacketType.Data && reply.Type != Gauge456MK3PacketType.Complete)
                {
                    builder.PendingFields.Clear();
                    return false;
                }

                var units = batch.GetColumn(Math.Max(0, valueColumn)).GetUnits();

                foreach (var field in builder.GetItems())
                {
                    builder.PendingFields.Add(field);

                    if (builder.PendingFields.Count == ReadingFields)
                    {
                        var record = GaugeAsciiPacketBuilder.Record(builder.PendingFields);
                        builder.PendingFields.Clear();

                        var side = AddReading(batch, units, record, valueColumn, minColumn, maxColumn);

                        if (side == "0")
                        {
                            side0Count++;
                        }
                        else if (side == "1")
                        {
                            side1Count++;
                        }
                    }
                }

                if (reply.Type == Gauge456MK3PacketType.Complete)
                {
                    // A reading cut short by the end of the data is dropped.
                    builder.PendingFields.Clear();
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Asks for the batch list; ReadBatchItem then reads it item by item.
        /// </summary>
        public void RequestBatchList()
        {
            lock (_lock)
            {
                _batchListBuilder = new GaugeSTM456PacketBuilder();
                _link.Send("BL");
            }
        }

        /// <summary>
        /// Asks for a slot's readings; ReadReadingPacket then reads them packet by packet.
        /// </summary>
        public void RequestBatchReadings(int slot)
        {
            lock (_lock)
            {
                _link.Send("BR", slot.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Puts the gauge in batch mode and returns what it reports about itself.
        /// </summary>
        public ConnectionDetails SwitchToBatchMode()
        {
            lock (_lock)
            {
                Exception failure = null;

                for (var attempt = 0; attempt < GaugeAsciiPacketLink.Tries; attempt++)
                {
                    try
                    {
                        var reply = _link.Request(new GaugeSTM456PacketBuilder(), "MB");

                        if (reply.Type == Gauge456MK3PacketType.Nak || reply.Type == Gauge456MK3PacketType.Na)
                        {
                            throw new InvalidOperationException("Gauge refused batch mode");
                        }

                        if (reply.Type != Gauge456MK3PacketType.Complete)
                        {
                            throw new InvalidDataException("Unexpected reply to batch mode");
                        }

                        var build = GaugeAsciiPacketLink.ParseInt(reply, 0, 0);

                        return new ConnectionDetails
                        {
                            BuildType = Enum.IsDefined(typeof(GaugeSTM456Builds), build) ? (GaugeSTM456Builds)build : GaugeSTM456Builds.Unknown,
                            SerialNumber = reply.GetItemString(1),
                            FirmwareVersion = reply.GetItemString(2)
                        };
                    }
                    catch (TimeoutException e)
                    {
                        failure = e;
                    }
                }

                throw failure;
            }
        }

        public void SwitchToReadingMode()
        {
            lock (_lock)
            {
                _link.Command("MR");
            }
        }

        private string AddReading(ThicknessBatch batch, BaseUnits units, Gauge456MK3PacketResponse record, int valueColumn, int minColumn, int maxColumn)
        {
            var time = GaugeAsciiPacketLink.ParseTime(record, 0);
            var side = record.GetItemString(1);
            var flags = (GaugeAsciiPacketLink.ParseInt(record, 2) & 0x01) != 0 ? BatchReadingFlags.GaugeExcluded : BatchReadingFlags.IncludeInStats;
            var row = new double[batch.ColumnCount];

            for (var i = 0; i < row.Length; i++)
            {
                row[i] = double.NaN;
            }

            SetColumn(row, valueColumn, GaugeUnitHelper.ToStoreValue(units, _batchUnit, GaugeAsciiPacketLink.ParseFloat(record, 3)));
            SetColumn(row, minColumn, GaugeUnitHelper.ToStoreValue(units, _batchUnit, GaugeAsciiPacketLink.ParseFloat(record, 4)));
            SetColumn(row, maxColumn, GaugeUnitHelper.ToStoreValue(units, _batchUnit, GaugeAsciiPacketLink.ParseFloat(record, 5)));

            var reading = batch.AddReading(time, row, flags, double.NaN, double.NaN, side);
            batch.UpdateColumnsForReading(reading);

            return side;
        }

        private static void SetColumn(double[] row, int column, double value)
        {
            if (column >= 0 && column < row.Length)
            {
                row[column] = value;
            }
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        private Gauge456MK3PacketResponse ReadHeader(int slot, ThicknessBatch batch)
        {
            var reply = _link.Request(new GaugeSTM456PacketBuilder(), "BH", slot.ToString(CultureInfo.InvariantCulture));

            if (reply.Type != Gauge456MK3PacketType.Complete)
            {
                throw new InvalidDataException($"Gauge sent no header for batch {slot}");
            }

            _batchUnit = GaugeAsciiPacketLink.ReadHeader(reply, batch);

            // Both sides start enabled when fitted; the driver turns off a side no reading used.
            var side0 = reply.GetItemString(10);
            var side1 = reply.GetItemString(11);
            batch.SetSideType(0, side0);
            batch.SetSideType(1, side1);
            batch.CalibrationInfoSide0 = SideCalibration(side0, GaugeAsciiPacketLink.ParseTime(reply, 12), true);
            batch.CalibrationInfoSide1 = SideCalibration(side1, GaugeAsciiPacketLink.ParseTime(reply, 13), side1.Length > 0);

            batch.ProbeId = reply.GetItemString(14);
            batch.ProbeType = reply.GetItemString(15);

            return reply;
        }

        private bool ReadLiveReading(out double[] values, out string side, out BaseUnit unit, out GaugeSTM456ScanModeLiveReadingType readingType)
        {
            values = new double[0];
            side = "";
            unit = null;
            readingType = GaugeSTM456ScanModeLiveReadingType.Normal;

            lock (_lock)
            {
                var reply = _link.Request(new GaugeSTM456PacketBuilder(), "LR");

                if (reply.Type != Gauge456MK3PacketType.Complete)
                {
                    return false;
                }

                var type = GaugeAsciiPacketLink.ParseInt(reply, 0, -1);

                if (!Enum.IsDefined(typeof(GaugeSTM456ScanModeLiveReadingType), type))
                {
                    throw new InvalidDataException("Unknown live reading type");
                }

                readingType = (GaugeSTM456ScanModeLiveReadingType)type;
                unit = GaugeUnitHelper.ThicknessUnitFromCode(GaugeAsciiPacketLink.ParseInt(reply, 1, -1)) ?? new MicronUnit();
                side = reply.GetItemString(2);

                var count = Math.Max(0, reply.GetItemCount() - 3);
                values = new double[count];

                for (var i = 0; i < count; i++)
                {
                    values[i] = GaugeAsciiPacketLink.ParseFloat(reply, 3 + i);
                }

                return count > 0;
            }
        }

        private static ThicknessBatch.CalibrationInfo SideCalibration(string sideType, DateTime? date, bool enabled)
        {
            return new ThicknessBatch.CalibrationInfo
            {
                Enabled = enabled,
                CalibrationType = ThicknessBatchCalibrationType.Electromagnetic,
                Material = sideType ?? "",
                Date = date ?? default(DateTime),
                IsFactory = !date.HasValue
            };
        }

        /// <summary>
        /// What the gauge reports when it enters batch mode.
        /// </summary>
        public class ConnectionDetails
        {
            public GaugeSTM456Builds BuildType { get; set; } = GaugeSTM456Builds.Unknown;

            public string FirmwareVersion { get; set; } = "";

            public string SerialNumber { get; set; } = "";
        }
    }
}
