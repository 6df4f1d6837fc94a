namespace TalriZa.Model
{
    /// <summary>
    /// Details Range Low
    /// </summary>
    public enum DetailsRangeLow
    {
        /// <summary>
        /// The batch
        /// </summary>
        Batch = 100,
        /// <summary>
        /// The single column batch
        /// </summary>
        SingleColumnBatch = 200,
        /// <summary>
        /// The appearance batch
        /// </summary>
        AppearanceBatch = 300,
        /// <summary>
        /// The sspc batch
        /// </summary>
        SSPCBatch = 400,
        /// <summary>
        /// The surface cleanliness batch
        /// </summary>
        SurfaceCleanlinessBatch = 500,
        /// <summary>
        /// The adhesion batch
        /// </summary>
        AdhesionBatch = 600,
        /// <summary>
        /// The ultrasonic batch
        /// </summary>
        UltrasonicBatch = 700,
    }
}
