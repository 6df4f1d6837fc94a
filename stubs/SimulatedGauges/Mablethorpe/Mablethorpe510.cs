// Stands in for the 510 pull-off adhesion gauge ("E-510-..."), written from the app's Gauge510Interface and Gauge510
// (link, PC_COMMS read and cleared, C_BUILD_TYPE, then LIVE_SETTINGS polled; a pull the app starts: MEAS_STATE
// checked, LIVE_SETTINGS written, MEAS_CTRL 1, MEAS_STATE until running, then PULL_POINTS with LAST_RDG and SAVE_RDG
// every other time until the save question is answered and the gauge is idle; for batches the batch list, and per
// batch the data entries and the entries).
//   MEAS_STATE     integer, 1 byte: 0 idle, 2 running, 7 complete (the other states are not simulated).
//   MEAS_CTRL      integer, 1 byte: 1 starts a pull (from idle), 0 stops it.
//   LIVE_SETTINGS  byte array, 15 bytes: limit enabled byte, limit uint32 (MPa x 1e6), target rate uint32
//                  (MPa/s x 1e6), hold time uint32 (ms), dolly size byte, pull-to-max byte.
//   PULL_POINTS    byte array: state byte, spare byte, count uint16 and that many pressures (floats, MPa) logged
//                  since it was last read; reading it clears them.
//   LAST_RDG       byte array, 8 bytes: pressure float (NaN until the pull has a result), status uint16, duration
//                  uint16 (hundredths of a second).
//   SAVE_RDG       integer, 1 byte: 0 none, 1 pending (the gauge asks whether to keep the pull), 2 accept,
//                  3 decline; the app writes its answer.
//   Batch entries: a settings entry (Marker1 bit 0x02: header and LIVE_SETTINGS), then per reading a reading entry
//   (header, status uint16, pressure float, duration uint16, reading rate byte, spare byte, point count uint16, the
//   points) and, for curves too long for one entry, plot entries (Marker1 bit 0x08: header with the reading's index,
//   point count uint16, the points).
// In gauges.json pressures are in MPa and durations in seconds. Each live reading is the result of the next pull the
// app starts: [pressure], with "duration" (default 2), "status" (default 1, complete; 3 adds the popped dolly) and
// "points" (else a straight rise to the pressure, 20 a second). The gauge's "answer" ("accept" or "decline") with
// "answerMs" answers the save question on the gauge; without it the app answers. A batch gives "dollySize" (0 10 mm,
// 1 14.2 mm, 2 20 mm, 3 50 mm), "targetRate" (MPa/s), "holdTime" (s), "pullToMax" and limits.low; a reading "points"
// and "rate" (0-5, 5 for 20 a second).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GaugeSimulation
{
    internal sealed class Mablethorpe510 : MablethorpeGauge
    {
        private const byte Idle = 0;
        private const byte Running = 2;
        private const byte Complete = 7;

        private const byte SaveNone = 0;
        private const byte SavePending = 1;
        private const byte SaveAccept = 2;
        private const byte SaveDecline = 3;

        private const int PointsPerSecond = 20;
        private const int PointsPerEntry = 200;

        public Mablethorpe510(GaugeConfig config)
            : base(config)
        {
        }

        protected override IReadOnlyList<(string Name, ushort Code)> Builds { get; } = new[]
        {
            ("Top", (ushort)26117),
            ("Standard", (ushort)26116),
        };

        protected override Session CreateSession(Connection connection)
        {
            return new PullSession(this, connection);
        }

        protected override IEnumerable<Variable> KindVariables(Session session)
        {
            var pulls = (PullSession)session;
            yield return Variable.Integer("MEAS_STATE", 1, () => pulls.State);
            yield return Variable.Integer("MEAS_CTRL", 1, () => pulls.State == Running ? 1 : 0, value => pulls.Control((int)value));
            yield return Variable.Bytes("LIVE_SETTINGS", 15, () => pulls.Settings.ToArray(), value => Array.Copy(value, pulls.Settings, Math.Min(15, value.Length)));
            yield return Variable.Bytes("PULL_POINTS", 0xFF, pulls.TakePoints);
            yield return Variable.Bytes("LAST_RDG", 8, () => pulls.Result.ToArray());
            yield return Variable.Integer("SAVE_RDG", 1, () => pulls.Save, value => pulls.Save = (byte)value);
        }

        protected override void Tick(Session session)
        {
            ((PullSession)session).Tick();
        }

        protected override List<Entry> Entries(BatchConfig batch, BatchConfig whole, DateTime created)
        {
            var timeInDataEntries = ConfigReader.Flag(Config.Extra, "timeInDataEntries", false);
            var entries = new List<Entry>();
            ushort index = 0;
            var settings = Header(EntryActive, EntryCalibrationBit, index++, GaugeTime(created)).Concat(SettingsOf(whole)).ToArray();
            entries.Add(new Entry(settings, created));
            for (var i = 0; i < batch.Readings.Count; i++)
            {
                var reading = batch.Readings[i];
                var time = ReadingTime(created, reading, i);
                var gaugeTime = timeInDataEntries ? 0 : GaugeTime(time);
                var pressure = reading.Value(0, 0);
                var duration = reading.Number("duration") ?? 2;
                var points = reading.Numbers("points") ?? Rise(pressure, duration);
                var readingIndex = index++;
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                writer.Write(Header(reading.Deleted ? EntryDeletedWithTag : EntryActive, 0, readingIndex, gaugeTime));
                writer.Write((ushort)(reading.Number("status") ?? 1));
                writer.Write(GaugeFloat(pressure));
                writer.Write((ushort)Math.Round(duration * 100));
                writer.Write((byte)(reading.Number("rate") ?? 5));
                writer.Write((byte)0);
                var first = points.Take(PointsPerEntry).ToList();
                writer.Write((ushort)first.Count);
                first.ForEach(p => writer.Write((float)p));
                entries.Add(new Entry(stream.ToArray(), time));
                for (var start = PointsPerEntry; start < points.Length; start += PointsPerEntry)
                {
                    var more = points.Skip(start).Take(PointsPerEntry).ToList();
                    stream = new MemoryStream();
                    writer = new BinaryWriter(stream);
                    writer.Write(Header(EntryActive, 0x08, readingIndex, gaugeTime));
                    writer.Write((ushort)more.Count);
                    more.ForEach(p => writer.Write((float)p));
                    entries.Add(new Entry(stream.ToArray(), time));
                }
            }
            return entries;
        }

        private static byte[] SettingsOf(BatchConfig whole)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            var limit = whole.Limits?.Low;
            writer.Write((byte)(limit != null ? 1 : 0));
            writer.Write((uint)Math.Round((limit ?? 0) * 1e6));
            writer.Write((uint)Math.Round(ConfigReader.Number(whole.Extra, "targetRate", 1) * 1e6));
            writer.Write((uint)Math.Round(ConfigReader.Number(whole.Extra, "holdTime", 0) * 1000));
            writer.Write((byte)ConfigReader.Number(whole.Extra, "dollySize", 2));
            writer.Write((byte)(ConfigReader.Flag(whole.Extra, "pullToMax", false) ? 1 : 0));
            return stream.ToArray();
        }

        /// <summary>
        /// A straight rise to a pressure over a time, PointsPerSecond points a second.
        /// </summary>
        private static double[] Rise(double pressure, double seconds)
        {
            var count = Math.Max(2, (int)Math.Round(seconds * PointsPerSecond));
            return Enumerable.Range(1, count).Select(i => pressure * i / count).ToArray();
        }

        /// <summary>
        /// A connection's pulls: the state, the settings, the points logged and the result.
        /// </summary>
        private sealed class PullSession : Session
        {
            private readonly Mablethorpe510 _gauge;
            private readonly List<float> _logged = new List<float>();
            private int _pulls;
            private double[] _curve;
            private DateTime _started;
            private int _curveSent;
            private ReadingConfig _reading;
            private DateTime _pendingSince;

            public PullSession(Mablethorpe510 gauge, Connection connection)
                : base(gauge, connection)
            {
                _gauge = gauge;
            }

            public byte State { get; private set; } = Idle;

            public byte Save { get; set; } = SaveNone;

            public byte[] Settings { get; } = SettingsOf(new BatchConfig());

            public byte[] Result { get; private set; } = Outcome(float.NaN, 0, 0);

            public void Control(int value)
            {
                lock (_logged)
                {
                    if (value == 1 && State == Idle)
                    {
                        var live = _gauge.Config.Live?.Readings ?? new List<ReadingConfig>();
                        _reading = live.Count == 0 ? new ReadingConfig { Values = new[] { 5.0 } } : live[_pulls % live.Count];
                        _pulls++;
                        var pressure = _reading.Value(0, 0);
                        _curve = _reading.Numbers("points") ?? Rise(pressure, _reading.Number("duration") ?? 2);
                        _curveSent = 0;
                        _started = DateTime.UtcNow;
                        Result = Outcome(float.NaN, 0, 0);
                        Save = SaveNone;
                        State = Running;
                    }
                    else if (value == 0 && State == Running)
                    {
                        Finish();
                    }
                }
            }

            public byte[] TakePoints()
            {
                lock (_logged)
                {
                    var stream = new MemoryStream();
                    var writer = new BinaryWriter(stream);
                    writer.Write(State);
                    writer.Write((byte)0);
                    var count = Math.Min(_logged.Count, (MablethorpeLink.MaximumPayload - 24) / 4);
                    writer.Write((ushort)count);
                    _logged.Take(count).ToList().ForEach(writer.Write);
                    _logged.RemoveRange(0, count);
                    return stream.ToArray();
                }
            }

            public void Tick()
            {
                lock (_logged)
                {
                    if (State == Running)
                    {
                        var due = Math.Min(_curve.Length, (int)((DateTime.UtcNow - _started).TotalSeconds * PointsPerSecond) + 1);
                        while (_curveSent < due)
                        {
                            _logged.Add((float)_curve[_curveSent++]);
                        }
                        if (_curveSent >= _curve.Length)
                        {
                            Finish();
                        }
                    }
                    else if (State == Complete)
                    {
                        // The motor has let go: the gauge asks whether to keep the pull.
                        State = Idle;
                        Save = SavePending;
                        _pendingSince = DateTime.UtcNow;
                    }
                    else if (Save == SavePending)
                    {
                        var answer = ConfigReader.Text(_gauge.Config.Extra, "answer");
                        if (answer != null && (DateTime.UtcNow - _pendingSince).TotalMilliseconds >= ConfigReader.Number(_gauge.Config.Extra, "answerMs", 1000))
                        {
                            Save = string.Equals(answer, "decline", StringComparison.OrdinalIgnoreCase) ? SaveDecline : SaveAccept;
                        }
                    }
                }
            }

            private void Finish()
            {
                var last = _curveSent > 0 ? _curve[_curveSent - 1] : 0;
                var pressure = _curveSent >= _curve.Length ? _reading.Value(0, last) : last;
                var status = (ushort)(_reading.Number("status") ?? 1);
                var duration = (DateTime.UtcNow - _started).TotalSeconds;
                Result = Outcome((float)pressure, status, (ushort)Math.Round(duration * 100));
                State = Complete;
            }

            private static byte[] Outcome(float pressure, ushort status, ushort duration)
            {
                return BitConverter.GetBytes(pressure).Concat(BitConverter.GetBytes(status)).Concat(BitConverter.GetBytes(duration)).ToArray();
            }
        }
    }
}
