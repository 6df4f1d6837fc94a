/*
 * Value record locating a project file by name, type, path and project name.
 */
namespace TalriZa.Model
{
     public struct ProjectFileLocation
    {
        public string FileName { get; set; }
        public IndexedType FileType { get; set; }
        public string Path { get; set; }
        public string ProjectName { get; set; }
    }
}
