using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Model;
using TalriZa.PageModels;
using TalriZa.Services;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// The gauges of the packet (STM456, 456MK3), Dover (460) and Mablethorpe ultrasonic (MTG) protocols, connected
    /// from the main menu through the Bluetooth picker.
    /// </summary>
    public class GaugeFamilyTests
    {
        private static T Service<T>() where T : class => FreshIOC.Container.Resolve<T>();

        /// <summary>
        /// The gauge of a device name, connected from the main menu through the Bluetooth picker unless it already is.
        /// </summary>
        internal static async Task<IGauge> Connect(string name)
        {
            var gauges = Service<IGaugeService>().Gauges;
            if (!gauges.Any(g => g.BluetoothDevice.Description == name))
            {
                AppHost.Answers["Select a Bluetooth device"] = name;
                ((MainMenuPageModel)AppHost.MainMenu).BluetoothClassicCommand.Execute(null);
                await AppHost.Until(() => gauges.Any(g => g.BluetoothDevice.Description == name));
            }
            return gauges.Single(g => g.BluetoothDevice.Description == name);
        }

        [Fact]
        public Task EveryRegisteredClassicGaugeTypeOpensItsDriver() => MainThread.Run(async () =>
        {
            var names = GaugeSimulation.SimulatedGauges.Current.Gauges.Select(g => g.Name).Where(n => n != "-CME5-123").ToList();
            foreach (var type in Service<IGaugeTypeService>().GaugeTypes.Where(t => !(t is GaugeType7410)))
            {
                var name = names.First(n => type.IsGauge(n, 0));
                var gauge = await Connect(name);
                Assert.Same(type, gauge.GaugeType);
                Assert.NotEmpty(gauge.SerialNumber);
                Assert.EndsWith(gauge.SerialNumber, name);
            }
        });

        /// <summary>
        /// Downloads a gauge's stored batch into a project folder of its own and opens it.
        /// </summary>
        private static async Task<(IGauge Gauge, Batch Batch)> DownloadAndOpen(string name, string batchName, string folder)
        {
            var gauge = await Connect(name);
            await AppHost.Until(() => gauge.SupportsBatching);
            Assert.True(gauge.SupportsBatching);
            var project = Service<IModelService>().GetProject(folder);
            await Task.Run(() =>
            {
                gauge.StartBatching();
                var batches = gauge.GetBatches();
                gauge.DownloadBatchesTo(batches.Where(b => b.Name == batchName).ToList(), project, "");
                gauge.EndBatching();
            });
            Service<IIndexingService>().UpdateFolder("Data", true);
            var file = Directory.GetFiles(Path.GetDirectoryName(project.SqliteFilePath)).Single(f => Path.GetFileNameWithoutExtension(f) == batchName);

            await Service<IIndexingService>().OpenViewer(AppHost.MainMenu.CoreMethods, Path.Combine("Data", folder, Path.GetFileName(file)));
            await AppHost.Until(() => AppHost.TopPage().BindingContext?.GetType().GetProperty("Batch") != null);
            var batch = (Batch)AppHost.TopPage().BindingContext.GetType().GetProperty("Batch").GetValue(AppHost.TopPage().BindingContext);
            // A batch downloaded from a 456 MK3 names no gauge; the live page gives it the connected one.
            if (string.IsNullOrEmpty(batch.GaugeId))
                batch.GaugeId = gauge.SerialNumber;
            return (gauge, batch);
        }

        [Theory]
        [InlineData("E-224/2-100003", "BEAM", 120.5)]
        [InlineData("Galtadex 456B 200001", "LID", 80.0)]
        [InlineData("E-460-300001", "CAR", 92.5)]
        [InlineData("E-MTG-333333", "PIPE", 12.5)]
        public Task StoredBatchDownloadsAndALiveReadingReachesTheOpenBatch(string name, string batchName, double live) => MainThread.Run(async () =>
        {
            var (_, batch) = await DownloadAndOpen(name, batchName, "Family " + batchName);
            var downloaded = batch.IncludedCount;
            Assert.True(downloaded >= 2, $"{downloaded} readings downloaded");

            GaugeSimulation.SimulatedGauges.Current[name].Take(live);
            await AppHost.Until(() => batch.IncludedCount == downloaded + 1);
            Assert.Contains(live, Enumerable.Range(0, batch.ColumnCount).Select(c => Math.Round(batch.GetIncludedReading(downloaded)[c], 2)));
            await AppHost.Home();
        });

        /// <summary>
        /// A scan preview of the MTG (flag bit 0 of its live record) is not stored; the held reading after it is.
        /// </summary>
        [Fact]
        public Task MtgScanPreviewIsNotStored() => MainThread.Run(async () =>
        {
            var (_, batch) = await DownloadAndOpen("E-MTG-333333", "PIPE", "Previews");
            var downloaded = batch.IncludedCount;

            var gauge = GaugeSimulation.SimulatedGauges.Current["E-MTG-333333"];
            gauge.Take(new GaugeSimulation.ReadingConfig { Values = new[] { 9.5 }, Extra = { ["preview"] = System.Text.Json.JsonDocument.Parse("true").RootElement } });
            gauge.Take(13.5);
            await AppHost.Until(() => batch.IncludedCount > downloaded);
            await Task.Delay(300);

            Assert.Equal(downloaded + 1, batch.IncludedCount);
            Assert.Equal(13.5, Math.Round(batch.GetIncludedReading(downloaded)[0], 2));
            await AppHost.Home();
        });

        /// <summary>
        /// The packet link (STM456 family) answers a packet whose checksum does not match with NAK and takes it
        /// when the gauge sends it again; three bad copies fail the exchange.
        /// </summary>
        [Fact]
        public void PacketWithABadChecksumIsAskedForAgain()
        {
            var session = new FakeSession();
            var replies = new Queue<byte[]>();
            session.Answer = _ => replies.Count > 0 ? replies.Dequeue() : null;
            var stm456 = new GaugeSTM456Interface(session);
            var item = new[] { "3", "0042004500410044", "2", "0", "65535", "0" };
            replies.Enqueue(Packet(item, false, true));
            replies.Enqueue(Packet(item, false, false));
            replies.Enqueue(Packet(new string[0], true, false));

            stm456.RequestBatchList();
            var batch = new GaugeSTM456Batch();
            Assert.True(stm456.ReadBatchItem(batch));
            Assert.False(stm456.ReadBatchItem(new GaugeSTM456Batch()));
            Assert.Equal((3, "BEAD", 2), (batch.Slot, batch.Name, batch.Readings));
            Assert.Equal(new byte[] { 0x15, 0x06, 0x06 }, session.Written.Where(b => b == 0x15 || b == 0x06));

            for (var i = 0; i < 3; i++)
                replies.Enqueue(Packet(item, false, true));
            stm456.RequestBatchList();
            Assert.Throws<InvalidDataException>(() => stm456.ReadBatchItem(new GaugeSTM456Batch()));
        }

        /// <summary>
        /// A 456 MK3 that answers the batch list with NAK refuses it.
        /// </summary>
        [Fact]
        public void Gauge456MK3RefusingTheBatchListThrows()
        {
            var session = new FakeSession { Answer = _ => new byte[] { 0x15 } };
            var mk3 = new Gauge456MK3Interface(session);

            mk3.RequestBatchList();
            Assert.Throws<InvalidOperationException>(() => mk3.ReadBatchItem(new Gauge456MK3Batch()));
        }

        /// <summary>
        /// The Dover link sends a request again when its reply's CRC does not match, and a reply of a status other
        /// than done is refused.
        /// </summary>
        [Fact]
        public void DoverReplyWithABadCrcIsAskedForAgainAndAFailedStatusThrows()
        {
            var session = new FakeSession();
            var requests = 0;
            session.Answer = request => DoverReply(request, DoverGauge.StatusOk, "{\"Model\":\"J460T\"}", ++requests == 1);
            var dover = new DoverGauge(session);

            Assert.Equal("{\"Model\":\"J460T\"}", dover.GetGaugeInfo());
            Assert.Equal(2, requests);

            session.Answer = request => DoverReply(request, DoverGauge.StatusNotFound, "", false);
            Assert.Equal(DoverGauge.StatusNotFound, Assert.Throws<DoverGaugeException>(() => dover.GetBatch(9)).Status);
        }

        /// <summary>
        /// A dry film thickness batch that a Bristol gauge (Dover link) took with a probe of one side downloads with its
        /// reading and that side's calibration.
        /// </summary>
        [Fact]
        public Task BristolBatchOfAOneSidedProbeDownloads() => MainThread.Run(async () =>
        {
            const string calibration = "{\"ProbeSerial\":\"P1\",\"ProbeType\":\"F\",\"ProbeSideCount\":1,\"Sides\":[{\"Id\":\"F\",\"Timestamp\":\"2024/05/01 08:00:00\",\"TopThickness\":1000,\"BottomThickess\":500}]}";
            var json = "{\"Name\":\"ROOF\",\"Timestamp\":\"2024/05/01 09:00:00\",\"CollectId\":4294967295,\"NumberOfReadings\":1,\"CTLimit\":{},"
                + "\"Calibration\":" + calibration + ",\"Calibrations\":[" + calibration + "],"
                + "\"Readings\":[{\"Data\":{\"Timestamp\":\"2024/05/01 09:01:00\",\"CTMean\":1253,\"Tag\":true}}]}";
            var session = new FakeSession();
            session.Answer = request => DoverReply(request, DoverGauge.StatusOk, json, false);
            var models = Service<IModelService>();
            var batch = models.GetBatch<DryFilmThicknessBatch>(models.GetProject("Bristol"), "ROOF");

            new GaugeBristolInterface(session, Service<ICollectTemplateService>()).GetDryFilmThicknessBatch(1, batch);

            Assert.Equal(1, batch.RowCount);
            Assert.Equal(125.3, batch.GetReading(0)[0], 3);
            Assert.True(batch.CalibrationInfoSide0.Enabled);
            Assert.Equal(100.0, batch.CalibrationInfoSide0.ThickFoil, 3);
            Assert.False(batch.CalibrationInfoSide1.Enabled);
        });

        /// <summary>
        /// A packet of the packet gauges: SOH, the items separated by MDLM, EOP or EOT, the XOR of the payload as two
        /// hex digits (a wrong one when corrupt).
        /// </summary>
        private static byte[] Packet(string[] items, bool last, bool corrupt)
        {
            var payload = Encoding.ASCII.GetBytes(string.Join("\u001C", items));
            var checksum = payload.Aggregate((byte)0, (x, b) => (byte)(x ^ b));
            return new byte[] { 0x01 }.Concat(payload).Append(last ? (byte)0x14 : (byte)0x17)
                .Concat(Encoding.ASCII.GetBytes((checksum ^ (corrupt ? 0xFF : 0)).ToString("X2"))).ToArray();
        }

        /// <summary>
        /// The Dover reply to a request frame: sync, its command and sequence, the status, the payload's length and
        /// the payload, and the CRC (a wrong one when corrupt).
        /// </summary>
        private static byte[] DoverReply(byte[] request, byte status, string text, bool corrupt)
        {
            var payload = Encoding.UTF8.GetBytes(text);
            var body = new[] { request[2], request[3], status }.Concat(BitConverter.GetBytes((uint)payload.Length)).Concat(payload).ToArray();
            var crc = (ushort)(DoverGauge.Crc16(body, 0, body.Length) ^ (corrupt ? 0xFFFF : 0));
            return new byte[] { 0xAA, 0x55 }.Concat(body).Concat(BitConverter.GetBytes(crc)).ToArray();
        }
    }
}
