/*
 * Gives page models the adhesion measurement message names as constants, each equal to a
 * TalriZaMessages constant, so a sender using one class and a receiver using the other still
 * match.
 */
namespace TalriZa.PageModels
{
    /// <summary>
    /// The adhesion measurement message names, the same strings as in TalriZaMessages.
    /// </summary>
    public static class MessagingConstants
    {
        public const string AbandonAdhesionMeasurementMessage = TalriZaMessages.AbandonAdhesionMeasurementMessage;
        public const string AdhesionPlotDataMessage = TalriZaMessages.AdhesionPlotDataMessage;
        public const string AdhesionReadingMessage = TalriZaMessages.AdhesionReadingMessage;
        /// <summary>
        /// The name differs from its source: this constant holds the value of
        /// AdhesionStartStateMessage, so subscribers under either name receive the same messages.
        /// </summary>
        public const string InvalidAdhesionStateMessage = TalriZaMessages.AdhesionStartStateMessage;
        public const string ShouldSaveAdhesionMeasurementAnswerMessage = TalriZaMessages.ShouldSaveAdhesionMeasurementAnswerMessage;
        public const string ShouldSaveAdhesionMeasurementQuestionMessage = TalriZaMessages.ShouldSaveAdhesionMeasurementQuestionMessage;
        public const string StartAdhesionMeasurementMessage = TalriZaMessages.StartAdhesionMeasurementMessage;
        public const string StopAdhesionMeasurementMessage = TalriZaMessages.StopAdhesionMeasurementMessage;
    }
}
