using TalriZa.Extensions;

namespace TalriZa.Services
{
    #region FileAction enum

    /// <summary>
    /// File Action
    /// </summary>
    public enum FileAction
    {
        /// <summary>
        /// The none
        /// </summary>
        None,
        /// <summary>
        /// The navigate
        /// </summary>
        Navigate,
        /// <summary>
        /// The copy
        /// </summary>
        Copy,
        /// <summary>
        /// The move
        /// </summary>
        Move,
        /// <summary>
        /// The delete
        /// </summary>
        Delete,
        /// <summary>
        /// The save
        /// </summary>
        Save,
        /// <summary>
        /// The download
        /// </summary>
        Download,
        /// <summary>
        /// The create
        /// </summary>
        Create,
        /// <summary>
        /// The select file
        /// </summary>
        SelectFile,
    }
    #endregion
}
