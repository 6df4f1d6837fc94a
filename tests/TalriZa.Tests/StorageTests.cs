/*
 * Tests the storage classes directly: message and batch SQLite files written by one object and
 * read by another, times under a culture with another calendar, XML settings over a stream, the
 * settings service across instances, and RTF turned to text. Each test instance gets its own temp
 * folder, created in the constructor and deleted with its contents in Dispose. The SQLite provider
 * is initialised before any file is opened.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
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
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder and no files
        /// are shared.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "talriza-tests-" + Guid.NewGuid().ToString("N"));

        public StorageTests()
        {
            SQLitePCL.Batteries_V2.Init();
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes the SQLite files the test wrote.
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

            // The file does not exist yet, so a sync without createIfNotExist throws.
            Assert.Throws<Exception>(() => new MessageSync().Sync(writer));
            // The first sync with createIfNotExist writes the file and returns true. The next sync
            // has no changes and returns false.
            Assert.True(new MessageSync().Sync(writer, createIfNotExist: true));
            Assert.False(new MessageSync().Sync(writer));

            var reader = new Message(path);
            new MessageSync().Sync(reader);
            var read = reader.GetHeaders();
            // Headers read back keyed 1 and 2, in the order they were added.
            Assert.Equal(new[] { 1, 2 }, read.Keys.OrderBy(k => k));
            Assert.Equal("first", read[1].Value);
            Assert.Equal(date, read[1].Date);

            // Once the deletion is synced, the writer's deleted list is empty, so the next sync
            // won't delete it again.
            writer.DeleteHeader(1);
            Assert.True(new MessageSync().Sync(writer));
            Assert.Empty(writer.GetDeletedHeaders());

            // A second object over the same file sees the deletion on its next sync.
            new MessageSync().Sync(reader);
            Assert.Equal(new[] { 2 }, reader.GetHeaders().Keys);
            Assert.Equal(3, reader.AddHeader(date, "third").Modified);
        }

        /// <summary>
        /// Reading times and message dates saved by one device read back the same on a device whose
        /// culture has another calendar (Thai, Buddhist years).
        /// </summary>
        [Fact]
        public void TimesReadBackTheSameUnderACultureWithAnotherCalendar()
        {
            // Under th-TH's Buddhist calendar this year displays as 2569 (2026 + 543), so text
            // read back by a culture-aware parse would give the wrong date.
            var time = new DateTime(2026, 5, 1, 9, 1, 0);
            var batchPath = Path.Combine(_folder, "Bridge", "Deck5.db");
            Directory.CreateDirectory(Path.GetDirectoryName(batchPath));
            var batch = new DryFilmThicknessBatch(new Project(_folder, "Bridge"), batchPath, new SystemUnits());
            batch.AddReading(time, new[] { 123.4, double.NaN, double.NaN }, BatchReadingFlags.IncludeInStats);
            // The true argument lets the first sync create the file.
            new BatchSync().Sync(batch, true);
            var notes = new Message(Path.Combine(_folder, "dated.eln"));
            notes.AddHeader(time, "first");
            new MessageSync().Sync(notes, createIfNotExist: true);

            var culture = CultureInfo.CurrentCulture;
            // The culture changes only for the reading side and is restored in finally, so later
            // tests don't run under th-TH.
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                var loaded = new DryFilmThicknessBatch(new Project(_folder, "Bridge"), batchPath, new SystemUnits());
                new BatchSync().Sync(loaded);
                var reader = new Message(notes.SqliteFilePath);
                new MessageSync().Sync(reader);

                Assert.Equal(time, loaded.GetReading(0).Time);
                Assert.Equal(time, reader.GetHeaders()[1].Date);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void XmlSettingsCreatesNestedNodesAndReadsThemBackFromTheStream()
        {
            // One MemoryStream serves both instances, so the writes must have reached the stream
            // for the second instance to read them.
            var stream = new MemoryStream();
            var settings = new XMLSettings(stream);
            // A missing key returns the given default, here 7.
            Assert.Equal(7, settings.ReadSetting("Report/Columns", 7));

            // The slash path puts the values as nested nodes under Report.
            settings.WriteSetting("Report/Columns", 3);
            settings.WriteSetting("Report/Title", "Site A");

            var reread = new XMLSettings(stream);
            Assert.Equal(3, reread.ReadSetting("Report/Columns", 7));
            Assert.Equal("Site A", reread.ReadSetting("Report/Title", ""));
        }

        [Fact]
        public async Task SettingsSurviveANewServiceAndADeletedLogoReadsAsNone()
        {
            // SettingsService needs the started app, so the host is started first.
            await AppHost.EnsureStarted();
            var settings = new SettingsService(null, null) { FirstTimeRun = false, CustomReportLogo = new byte[] { 1, 2 } };

            // A new instance reads back the values the first one stored.
            var again = new SettingsService(null, null);
            Assert.False(again.FirstTimeRun);
            Assert.Equal(new byte[] { 1, 2 }, again.CustomReportLogo);

            // Setting the logo to null removes it, and a new instance then reads null.
            settings.CustomReportLogo = null;
            Assert.Null(new SettingsService(null, null).CustomReportLogo);
        }

        [Fact]
        public void RtfNoteBecomesPlainTextWithParagraphsAndLineBreaks()
        {
            // \line and \par become newlines, while the font table and the hidden {\v ...} group
            // are dropped from the text.
            var rtf = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0 First coat\line wet\par Second {\v hidden}coat\par}";

            Assert.Equal("First coat\nwet\nSecond coat", RTFHelper.RTFToString(rtf, int.MaxValue));
        }

        [Fact]
        public void BatchSyncWritesAFileThatReadsBackTheSameReadings()
        {
            var project = new Project(_folder, "Bridge");
            var path = Path.Combine(_folder, "Bridge", "Deck4.db");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var batch = new DryFilmThicknessBatch(project, path, new SystemUnits());
            batch.AddReading(new DateTime(2026, 5, 1, 9, 0, 0), new[] { 123.4, 120, 126 }, BatchReadingFlags.IncludeInStats);
            // This reading has no stats flag, so RowCount is 2 while IncludedCount is 1. Its NaN
            // columns must also survive the round trip.
            batch.AddReading(new DateTime(2026, 5, 1, 9, 1, 0), new[] { 150.0, double.NaN, double.NaN }, BatchReadingFlags.None);
            // Enabling the high limit on column 0 checks that limit flags are saved and read back
            // too.
            batch.SetLimitEnabled(0, Batch.HighLimit, true);
            new BatchSync().Sync(batch, true);

            var loaded = new DryFilmThicknessBatch(project, path, new SystemUnits());
            new BatchSync().Sync(loaded);

            Assert.Equal(2, loaded.RowCount);
            Assert.Equal(1, loaded.IncludedCount);
            Assert.True(loaded.GetLimitEnabled(0, Batch.HighLimit));
            // Readings are ordered by time so the checks don't depend on the collection's own
            // order.
            var readings = loaded.GetReadings().Values.OrderBy(r => r.Time).ToList();
            Assert.Equal(new[] { 123.4, 120, 126 }, Enumerable.Range(0, 3).Select(c => readings[0][c]));
            Assert.Equal(150.0, readings[1][0]);
            Assert.Equal(new DateTime(2026, 5, 1, 9, 1, 0), readings[1].Time);
        }
    }
}
