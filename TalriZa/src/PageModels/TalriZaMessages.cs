namespace TalriZa.PageModels
{
    /// <summary>
    /// TalriZaMessages
    /// </summary>
    public static class TalriZaMessages
    {
        /// <summary>
        /// The abandon adhesion measurement message
        /// </summary>
        public const string AbandonAdhesionMeasurementMessage = "AbandonAdhesionMeasurementMessage";
        /// <summary>
        /// The adhesion plot data message
        /// </summary>
        public const string AdhesionPlotDataMessage = "AdhesionPlotDataMessage";
        /// <summary>
        /// The adhesion reading message
        /// </summary>
        public const string AdhesionReadingMessage = "AdhesionReadingMessage";
        /// <summary>
        /// The batch statistics updated message
        /// </summary>
        public const string BatchStatisticsUpdatedMessage = "BatchStatisticsUpdatedMessage";
        /// <summary>
        /// The build project path message
        /// </summary>
        public const string BuildProjectPathMessage = "BuildProjectPathMessage";
        /// <summary>
        /// The batches downloaded message
        /// </summary>
        public const string BatchesDownloadedMessage = "BatchesDownloadedMessage";
        /// <summary>
        /// The climate interval message
        /// </summary>
        public const string ClimateIntervalMessage = "ClimateIntervalMessage";
        /// <summary>
        /// The copy move complete message
        /// </summary>
        public const string CopyMoveCompleteMessage = "CopyMoveCompleteMessage";

        /// <summary>
        /// The gauge status message
        /// </summary>
        public const string GaugeStatusMessage = "GaugeStatusMessage";

        /// <summary>
        /// The live reading message
        /// </summary>
        public const string LiveReadingMessage = "LiveReadingMessage";

        /// <summary>
        /// The open item message
        /// </summary>
        public const string OpenItemMessage = "OpenItemMessage";
        /// <summary>
        /// The open URL message
        /// </summary>
        public const string OpenUrlMessage = "OpenUrlMessage";
        /// <summary>
        /// The request gauge status message
        /// </summary>
        public const string RequestGaugeStatusMessage = "RequestGaugeStatusMessage";

        /// <summary>
        /// The selected reading message
        /// </summary>
        public const string SelectedReadingMessage = "SelectedReadingMessage";
        /// <summary>
        /// The setup gauge message
        /// </summary>
        public const string SetupGaugeMessage = "SetupGaugeMessage";

        /// <summary>
        /// The adhesion start state message
        /// </summary>
        public const string AdhesionStartStateMessage = "InvalidAdhesionStateMessage";
        /// <summary>
        /// The should save adhesion measurement answer message
        /// </summary>
        public const string ShouldSaveAdhesionMeasurementAnswerMessage = "ShouldSaveAdhesionMeasurementAnswerMessage";
        /// <summary>
        /// The should save adhesion measurement question message
        /// </summary>
        public const string ShouldSaveAdhesionMeasurementQuestionMessage = "ShouldSaveAdhesionMeasurementQuestionMessage";
        /// <summary>
        /// The start adhesion measurement message
        /// </summary>
        public const string StartAdhesionMeasurementMessage = "StartAdhesionMeasurementMessage";
        /// <summary>
        /// The stop adhesion measurement message
        /// </summary>
        public const string StopAdhesionMeasurementMessage = "StopAdhesionMeasurementMessage";

        /// <summary>
        /// The file selected message
        /// </summary>
        public const string FileSelectedMessage = "FileSelectedMessage";
        /// <summary>
        /// The selected report outputs message
        /// </summary>
        public const string SelectedReportOutputsMessage = "SelectedReportOutputsMessage";
        /// <summary>
        /// The file saved message
        /// </summary>
        public const string FileSavedMessage = "FileSavedMessage";
    }
}
