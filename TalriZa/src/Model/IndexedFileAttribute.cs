using System;
using System.IO;
using System.Linq;

namespace TalriZa.Model
{
    /*
    * This class defines the requirements for the file manager to view a file in the project manager page.
    */

    public class IndexedFileAttribute : Attribute

    {
        public IndexedFileAttribute(int order, string group, string resource, string icon, string extension,
            bool isFolder, string directlyBelowFolder = "", bool isArchiveable = false, bool isReportable = false, bool isSendable = false)
        {
            Order = order;
            Group = group;
            Resource = resource;
            Icon = icon;
            Extension = extension;
            IsFolder = isFolder;
            DirectlyBelowFolder = directlyBelowFolder;
            IsArchiveable = isArchiveable;
            IsReportable = isReportable;
            IsSendable = isSendable;
        }

        /// <summary>
        /// The order to list in the ListView
        /// </summary>
        public int Order { get; }

        public bool IsArchiveable { get; }
        public bool IsReportable { get; }
        public bool IsSendable { get; }
        
        /// <summary>
        /// This file's extension to match to display this File Location.
        /// Note, if Folder then all files that match the required folder
        /// and not sub-folder are to be returned i.e. Folder1/SubFolder/File.txt
        /// will not show in Folder1 file location view.
        /// Allows overriding of Folders by defining an extension
        /// </summary>
        public string Extension { get; }
        /// <summary>
        /// This file's associated icon. Allows overriding per extension
        /// </summary>
        public string Icon { get; }
        
        /// <summary>
        /// If this file is directory based.
        /// </summary>
        public bool IsFolder { get; }
        
        /// <summary>
        /// The i18n name to display to the user
        /// </summary>
        public string Resource { get; }
        /// <summary>
        /// For FileTypes which are stored in a project - open this folder path only
        /// </summary>
        public string DirectlyBelowFolder { get; }
        /// <summary>
        /// The group this file is in within the file manager. Some folders contain multiple groups.
        /// Which should be separated onscreen. This value is the title of the group which it will
        /// appear under. The group is optional as may folders want to directly expose files.
        /// </summary>
        public string Group { get; }
        #region Methods
        /// <summary>
        /// Matches on the folder flag, then on the parent folder when DirectlyBelowFolder is set
        /// (files in deeper subfolders and paths ending in a separator are excluded), then on the
        /// extension when one is set. The extension comparison keeps the leading dot and is case
        /// sensitive.
        /// </summary>
        public bool IsMatch(string fileName, bool isFolder)
        {
            var matchesFolderRequirements = string.IsNullOrEmpty(DirectlyBelowFolder) || fileName.Length > 0 && Path.GetDirectoryName(fileName) == DirectlyBelowFolder && fileName.Last() != Path.DirectorySeparatorChar;
            if (IsFolder == isFolder
                && matchesFolderRequirements
                && (Extension == Path.GetExtension(fileName) || string.IsNullOrEmpty(Extension)))
                return true;
            return false;
        }
        #endregion
    }
}
