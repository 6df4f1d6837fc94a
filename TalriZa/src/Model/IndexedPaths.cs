namespace TalriZa.Model
{
    /// <summary>
    /// Indexed Paths
    /// </summary>
    public static class IndexedPaths
    {
        /// <summary>
        /// The dummy project
        /// </summary>
        public const string DummyProject = "..";

        /// <summary>
        /// The batches
        /// </summary>
        public const string Batches = "Batches";
        /// <summary>
        /// The saved reports
        /// </summary>
        public const string SavedReports = "Saved Reports";
        /// <summary>
        /// The collects
        /// </summary>
        public const string Collects = "Collects";

        /// <summary>
        /// The projects
        /// </summary>
        public const string Projects = "Data";
        /// <summary>
        /// The report designs
        /// </summary>
        public const string ReportDesigns = "Designs";
        /// <summary>
        /// The reports
        /// </summary>
        public const string Reports = "Reports";

        /// <summary>
        /// The documents
        /// </summary>
        public const string Documents = "Documents";
    }
}
