namespace TalriZa.Services
{
    #region DoverDeviceFlag enum

    /// <summary>
    /// Dover Device Flag
    /// </summary>
    public enum DoverDeviceFlag
    {
        /// <summary>
        /// The out of the box
        /// </summary>
        OutOfTheBox,
        /// <summary>
        /// The final test complete
        /// </summary>
        FinalTestComplete,
        /// <summary>
        /// The first time programmed
        /// </summary>
        FirstTimeProgrammed

    }
    #endregion
}
