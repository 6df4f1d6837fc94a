using System.IO;
using System;

namespace TalriZa.Model
{
	public class EdfIndexed : BaseIndexed
	{
        private const string MinimumCompatibleReport = "2.0.62";
        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(this.FilePath); }
        }

        public string MinimumTalriZa { get; set; }

        /// <summary>
        /// True when MinimumTalriZa is 2.0.62 or later. Version throws on a null or malformed
        /// string.
        /// </summary>
        public bool IsCompatible
        {
            get { return new Version(MinimumTalriZa).CompareTo(new Version(MinimumCompatibleReport)) >= 0; }
        }

    }
}
