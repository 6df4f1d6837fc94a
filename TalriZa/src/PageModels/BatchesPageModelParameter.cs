/*
 * Holds the arguments for opening the batches page as get-only properties that the constructor
 * sets once. Only the project and the project-relative path are required; the rest default to
 * FileAction.None, false flags, null type sets and ProjectSections.All. The two HashSet arguments
 * are stored by reference, so later changes a caller makes to a set passed here are visible
 * through FilteredTypes and InitialExpanded.
 */
namespace TalriZa.PageModels
{
    public class BatchesPageModelParameter
    {
        #region Constructors

        public BatchesPageModelParameter(
            TalriZa.Model.Project project,
            string                   projectRelativePath,
            TalriZa.Services.FileAction                  action                    = TalriZa.Services.FileAction.None,
            bool                     buildPathHistory          = false,
            System.Collections.Generic.HashSet<TalriZa.Model.IndexedType> initialExpanded          = null,
            System.Collections.Generic.HashSet<TalriZa.Model.IndexedType> filteredTypes            = null,
            bool                     expandAll                 = false,
            ProjectSections                 buildPathHistorySections  = ProjectSections.All)
        {
            Action                   = action;
            Project                  = project;
            ProjectRelativePath      = projectRelativePath;
            BuildPathHistory         = buildPathHistory;
            InitialExpanded          = initialExpanded;
            FilteredTypes            = filteredTypes;
            ExpandAll                = expandAll;
            // BuildPathHistorySections is kept even when BuildPathHistory is false; the
            // constructor does not relate the two.
            BuildPathHistorySections = buildPathHistorySections;
        }

        #endregion


        #region Public Properties

        public System.Collections.Generic.HashSet<TalriZa.Model.IndexedType> FilteredTypes { get; }
        public System.Collections.Generic.HashSet<TalriZa.Model.IndexedType> InitialExpanded { get; }
        public bool                     ExpandAll                 { get; }
        public TalriZa.Services.FileAction                  Action                    { get; }
        public TalriZa.Model.Project Project                   { get; }
        public string                   ProjectRelativePath       { get; }
        public bool                     BuildPathHistory          { get; }
        public ProjectSections                 BuildPathHistorySections  { get; }

        #endregion
    }
}
