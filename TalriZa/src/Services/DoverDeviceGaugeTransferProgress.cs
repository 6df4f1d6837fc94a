namespace TalriZa.Services
{
    #region DoverGaugeTransferProgress
    /// <summary>
    /// delegate to be called to return progress
    /// </summary>
    /// <param name="progress">between 0 and 1</param>
    public delegate void DoverGaugeTransferProgress(double progress);
    #endregion
}
