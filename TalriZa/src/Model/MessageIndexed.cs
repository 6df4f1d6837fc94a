using System;

namespace TalriZa.Model
{
	/// <summary>
	/// Used to uniquely identify mobile indexes
	/// This allows constant XML Header information
	/// </summary>
	public class MessageIndexed : BaseIndexed
    {
        #region Properties

        /// <summary>
        /// The date of the latest message
        /// </summary>
        public DateTime? LastMessage { get; set; }

		/// <summary>
		/// The file path (without .xml) of the message file
		/// </summary>
		public string Name { get; set; }

        #endregion
    }
}
