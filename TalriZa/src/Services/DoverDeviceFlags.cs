namespace TalriZa.Services
{
    #region DoverDeviceFlags struct

    /// <summary>
    /// Dover Device Flags
    /// </summary>
    public struct DoverDeviceFlags
    {
        /// <summary>
        /// The out of the box
        /// </summary>
        public bool OutOfTheBox;
        /// <summary>
        /// The final test complete
        /// </summary>
        public bool FinalTestComplete;
        /// <summary>
        /// The first time programmed
        /// </summary>
        public bool FirstTimeProgrammed;
    }
    #endregion
}
