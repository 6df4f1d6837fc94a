using System;
using System.IO;

namespace TalriZa.Model
{
	/// <summary>
	/// Used to uniquely identify mobile indexes
	/// This allows constant XML Header information
	/// </summary>
	public class CollectIndexed : BaseIndexed
	{
		#region Properties

		/// <summary>
		/// The type of batch encoded in the index
		/// </summary>
		public Type BatchType { get; set; }

		/// <summary>
		/// The guid in the index file calculated from the batch file
		/// </summary>
		public string Guid { get; set; }

		/// <summary>
		/// The number of readings in the batch
		/// </summary>
		public int ReadingCount { get; set; }

		/// <summary>
		/// The file name of the batch
		/// </summary>
		public string Name => Path.GetFileNameWithoutExtension(FilePath);

		#endregion Properties
	}
}
