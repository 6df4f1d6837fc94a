/*
 * App settings: first-run and help flags, the cloud provider name and sync interval, the report
 * logo and sections, display and export choices, and per-batch chart, statistics and
 * reading-column choices keyed by batch and column.
 */
using System;
using TalriZa.Extensions;
using TalriZa.Model;

namespace TalriZa.Services
{
    public interface ISettingsService
    {
        bool FirstTimeRun { get; set; }
        bool FirstTimeRunCustomReports { get; set; }
        /// <summary>
        /// CloudService compares this with each registered provider's class name to pick the active
        /// one, so it must equal that name exactly; any other value leaves no provider active.
        /// </summary>
        string CloudProvider { get; set; }
        int CloudSyncMinutes { get; set; }
        byte[] CustomReportLogo { get; set; }
        bool GPSTagLiveReadings { get; set; }
        bool ShowMainScreenHelp { get; set; }
        bool ShowProjectsScreenHelp { get; set; }
        bool ShowBatchesScreenHelp { get; set; }
        bool LegacyMode { get; set; }
        ProjectDisplayOptions ProjectDisplay { get; set; }
        StandardReportLogoTypes StandardReportLogoType { get; set; }
        bool StandardReportPhotos { get; set; }
        bool StandardReportCollects { get; set; }
        bool StandardReportReadings { get; set; }
        bool StandardReportSummary { get; set; }
        bool StandardReportMap { get; set; }
        int IndexingSystemVersion { get; set; }
        OutputReportTypes DefaultOutputReportType { get; set; }
        ExportType ExportType { get; set; }

        /// <summary>
        /// Units are stored and returned as Type values for each set of base units.
        /// </summary>
        Type GetCurrentUnit(BaseUnits units);
        string[] GetExcludedStatistics(Batch batch, int column);
        int GetHistogramChartColumn(Batch batch);
        bool[] GetIndividualsChartColumnsEnabled(Batch batch);
        int GetPrimaryReadingColumn(Batch batch);
        int[] GetSecondaryReadingColumns(Batch batch);
        void SetCurrentUnit(BaseUnits units, Type unit);
        void SetExcludedStatistics(Batch batch, int column, string[] validStatistics);
        void SetHistogramChartColumn(Batch batch, int column);
        void SetIndividualsChartColumnsEnabled(Batch batch, bool[] state);
        void SetPrimaryReadingColumn(Batch batch, int column);
        void SetSecondaryReadingColumns(Batch batch, int[] column);
    }

    /// <summary>
    /// Description attributes give each option's display text.
    /// </summary>
    public enum ProjectDisplayOptions
    {
        [Description("All")]
        All,
        [Description("Local")]
        Local,
        [Description("Cloud")]
        Cloud
    }
}
