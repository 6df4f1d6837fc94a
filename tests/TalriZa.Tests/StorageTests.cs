using System;
using System.IO;
using System.Linq;
using TalriZa.Model;
using TalriZa.Services;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// The message store's SQLite file and the XML settings that the reports keep.
    /// </summary>
    public class StorageTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "talriza-tests-" + Guid.NewGuid().ToString("N"));

        public StorageTests()
        {
            SQLitePCL.Batteries_V2.Init();
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void MessageSyncSavesNotesAndAnotherReaderSeesDeletions()
        {
            var path = Path.Combine(_folder, "notes.eln");
            var date = new DateTime(2024, 3, 4, 5, 6, 7);
            var writer = new Message(path);
            writer.AddHeader(date, "first");
            writer.AddHeader(date.AddHours(1), "second");

            Assert.Throws<Exception>(() => new MessageSync().Sync(writer));
            Assert.True(new MessageSync().Sync(writer, createIfNotExist: true));
            Assert.False(new MessageSync().Sync(writer));

            var reader = new Message(path);
            new MessageSync().Sync(reader);
            var read = reader.GetHeaders();
            Assert.Equal(new[] { 1, 2 }, read.Keys.OrderBy(k => k));
            Assert.Equal("first", read[1].Value);
            Assert.Equal(date, read[1].Date);

            writer.DeleteHeader(1);
            Assert.True(new MessageSync().Sync(writer));
            Assert.Empty(writer.GetDeletedHeaders());

            new MessageSync().Sync(reader);
            Assert.Equal(new[] { 2 }, reader.GetHeaders().Keys);
            Assert.Equal(3, reader.AddHeader(date, "third").Modified);
        }

        [Fact]
        public void XmlSettingsCreatesNestedNodesAndReadsThemBackFromTheStream()
        {
            var stream = new MemoryStream();
            var settings = new XMLSettings(stream);
            Assert.Equal(7, settings.ReadSetting("Report/Columns", 7));

            settings.WriteSetting("Report/Columns", 3);
            settings.WriteSetting("Report/Title", "Site A");

            var reread = new XMLSettings(stream);
            Assert.Equal(3, reread.ReadSetting("Report/Columns", 7));
            Assert.Equal("Site A", reread.ReadSetting("Report/Title", ""));
        }
    }
}
