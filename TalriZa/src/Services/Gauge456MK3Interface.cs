using System;
using System.Globalization;
using System.IO;
using Galtadex.Mobile;
using TalriZa.Model;

namespace TalriZa.Services
{
    /// <summary>
    /// Protocol of the 456MK3 coating thickness gauge: ASCII commands and packet replies (framing,
    /// ACK/NAK of packets and checksums in GaugeAsciiPacketBuilder and GaugeAsciiPacketLink).
    ///
    /// Item encodings: decimal numbers as ASCII; floats as 8 hex digits (the IEEE single's bytes,
    /// least significant first; 100.0 is "0000C842"); times as a uint32 of seconds since
    /// 1970-01-01 00:00 local time in 8 hex digits, least significant byte first; names as UTF-16
    /// code units, 4 hex digits each, high byte first; unit codes 0 µm, 1 mm, 2 mils, 3 inches.
    ///
    /// Commands (parameters after the mnemonic) and replies:
    ///   MR            ACK: the gauge is in reading mode.
    ///   MB            ACK: the gauge is in batch mode (no readings are taken).
    ///   LR            NA when no reading was taken since the last LR, else one Complete packet:
    ///                 value (float), side (ASCII, may be empty), unit code.
    ///   BL            NA when the gauge has no batches, else one Data packet per batch: slot,
    ///                 name, reading count; then an empty Complete packet.
    ///   BH slot       Complete packet: name, created time, unit code, low limit enabled (0/1),
    ///                 low limit, high limit enabled, high limit, nominal enabled, nominal (floats
    ///                 in the batch's unit), calibration method (ThicknessBatchCalibrationMethods
    ///                 value), probe serial (ASCII), probe type (ASCII). NAK for an unknown slot.
    ///   BR slot       The readings, four items each: value (float, batch unit), time, side
    ///                 (ASCII), flags (decimal, bit 0: deleted on the gauge). Items go in Data
    ///                 packets and end with a Complete packet; a reading may be split between
    ///                 packets. NA when the batch is empty.
    /// </summary>
    public class Gauge456MK3Interface : IDisposable
    {
        private const int ReadingFields = 4;
        private const int ReplyTimeout = 3000;

        private BaseUnit _batchUnit = new MicronUnit();
        private Gauge456MK3PacketBuilder _batchListBuilder;
        private bool _disposed;
        private GaugeAsciiPacketLink _link;
        private readonly object _lock = new object();

        public Gauge456MK3Interface(IBluetoothSession session)
        {
            _link = new GaugeAsciiPacketLink(session, ReplyTimeout);
        }

        ~Gauge456MK3Interface()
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
                var reply = _link.Request(new Gauge456MK3PacketBuilder(), "BH", slot.ToString(CultureInfo.InvariantCulture));

                if (reply.Type != Gauge456MK3PacketType.Complete)
                {
                    throw new InvalidDataException($"Gauge sent no header for batch {slot}");
                }

                _batchUnit = GaugeAsciiPacketLink.ReadHeader(reply, batch);
                batch.ProbeId = reply.GetItemString(10);
                batch.ProbeType = reply.GetItemString(11);
            }
        }

        /// <summary>
        /// Reads the next item of the list RequestBatchList asked for; false at its end.
        /// </summary>
        public bool ReadBatchItem(Gauge456MK3Batch batchItem)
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
                    // Complete ends the list; NA means there is none.
                    _batchListBuilder = null;

                    if (reply.Type == Gauge456MK3PacketType.Nak)
                    {
                        throw new InvalidOperationException("Gauge refused the batch list");
                    }

                    return false;
                }

                batchItem.Slot = GaugeAsciiPacketLink.ParseInt(reply, 0, Gauge456MK3Batch.EmptySlot);
                batchItem.Name = GaugeAsciiPacketLink.ParseUnicode(reply, 1);
                batchItem.Readings = GaugeAsciiPacketLink.ParseInt(reply, 2);

                return true;
            }
        }

        /// <summary>
        /// The last live reading; the value is in unit. False when the gauge has no new reading
        /// or the poll failed (the caller simply polls again).
        /// </summary>
        public bool ReadReading(out double reading, out string side, out BaseUnit unit)
        {
            reading = double.NaN;
            side = "";
            unit = null;

            lock (_lock)
            {
                Gauge456MK3PacketResponse reply;

                try
                {
                    reply = _link.Request(new Gauge456MK3PacketBuilder(), "LR");
                }
                catch (Exception e) when (e is TimeoutException || e is InvalidDataException)
                {
                    LogHelper.Log(e.ToString());
                    return false;
                }

                if (reply.Type != Gauge456MK3PacketType.Complete)
                {
                    return false;
                }

                reading = GaugeAsciiPacketLink.ParseFloat(reply, 0);
                side = reply.GetItemString(1);
                unit = GaugeUnitHelper.ThicknessUnitFromCode(GaugeAsciiPacketLink.ParseInt(reply, 2, -1)) ?? new MicronUnit();

                return !double.IsNaN(reading);
            }
        }

        /// <summary>
        /// Reads one packet of the readings RequestBatchReadings asked for into the batch. col is
        /// the number of fields of the current reading received so far and row the number of
        /// readings added; both carry over to the next packet. False after the last packet.
        /// </summary>
        public bool ReadReadingPacket(Gauge456MK3PacketBuilder builder, DryFilmThicknessBatch batch, ref int col, ref int row)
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
                    // NA: the batch has no readings.
                    builder.PendingFields.Clear();
                    col = 0;
                    return false;
                }

                if (row == 0 && col == 0 && builder.PendingFields.Count == 0)
                {
                    batch.VisibleColumns = new string[0];
                }

                var units = batch.GetColumn(0).GetUnits();

                foreach (var field in builder.GetItems())
                {
                    builder.PendingFields.Add(field);

                    if (builder.PendingFields.Count == ReadingFields)
                    {
                        AddReading(batch, units, GaugeAsciiPacketBuilder.Record(builder.PendingFields));
                        builder.PendingFields.Clear();
                        row++;
                    }
                }

                col = builder.PendingFields.Count;

                if (reply.Type == Gauge456MK3PacketType.Complete)
                {
                    // A reading cut short by the end of the data is dropped.
                    builder.PendingFields.Clear();
                    col = 0;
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
                _batchListBuilder = new Gauge456MK3PacketBuilder();
                _link.Send("BL");
            }
        }

        /// <summary>
        /// Asks for a batch's readings; ReadReadingPacket then reads them packet by packet.
        /// </summary>
        public void RequestBatchReadings(int slot)
        {
            lock (_lock)
            {
                _link.Send("BR", slot.ToString(CultureInfo.InvariantCulture));
            }
        }

        public void SwitchToBatchMode()
        {
            lock (_lock)
            {
                _link.Command("MB");
            }
        }

        public void SwitchToReadingMode()
        {
            lock (_lock)
            {
                _link.Command("MR");
            }
        }

        private void AddReading(DryFilmThicknessBatch batch, BaseUnits units, Gauge456MK3PacketResponse record)
        {
            var value = GaugeUnitHelper.ToStoreValue(units, _batchUnit, GaugeAsciiPacketLink.ParseFloat(record, 0));
            var time = GaugeAsciiPacketLink.ParseTime(record, 1);
            var side = record.GetItemString(2);
            var flags = (GaugeAsciiPacketLink.ParseInt(record, 3) & 0x01) != 0 ? BatchReadingFlags.GaugeExcluded : BatchReadingFlags.IncludeInStats;

            var reading = batch.AddReading(time, new[] { value, double.NaN, double.NaN }, flags, double.NaN, double.NaN, side);
            batch.UpdateColumnsForReading(reading);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }
    }
}
