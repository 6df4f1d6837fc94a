/*
 * Represents files, folders and drives by their full path and derives each display name from that
 * path. DeviceDirectory and DeviceFile can form a tree: each keeps its parent, and a directory
 * holds lists of child directories and files that callers fill in. The three Explorer types are
 * flat wrappers with no parent or children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalriZa.Model;


namespace TalriZa.Services
{
    public class DeviceDirectory
    {
        /// <summary>
        /// The child lists start empty and cannot be replaced, only changed; adding a child here
        /// does not set that child's Parent.
        /// </summary>
        public List<DeviceDirectory> Directories { get; } = new List<DeviceDirectory>();
        public List<DeviceFile> Files { get; } = new List<DeviceFile>();

        public DeviceDirectory(string fullPath, DeviceDirectory parent)
        {
            Parent   = parent;
            FullPath = fullPath;
        }

        public DeviceDirectory Parent { get; }

        public string FullPath { get; }
        public string Name
        {
            get
            {
                // A null or empty path is treated as the root and named "/"; a path ending in a
                // separator, such as "/data/", gives an empty name.
                if (!String.IsNullOrEmpty(FullPath))
                    return System.IO.Path.GetFileName(FullPath);
                return "/";
           }
        }
    }


    public class ExplorerFile
    {
        public ExplorerFile(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
        public string Name { get => Path.GetFileName(FullPath); }
    }


    public class ExplorerDrive
    {
        public ExplorerDrive(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
        /// <summary>
        /// The whole path is the name, because Path.GetFileName returns an empty string for a drive
        /// root such as "C:\".
        /// </summary>
        public string Name { get => FullPath; }
    }


    public class ExplorerDirectory
    {
        public ExplorerDirectory(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
        public string Name { get => Path.GetFileName(FullPath); }
    }


    public class DeviceFile
    {
        public DeviceFile(string fullPath, DeviceDirectory parent)
        {
            Parent   = parent;
            FullPath = fullPath;
        }

        public DeviceDirectory Parent   { get; }
        public string          FullPath { get; }
        public string          Name     { get => Path.GetFileName(FullPath); }
    }
}
