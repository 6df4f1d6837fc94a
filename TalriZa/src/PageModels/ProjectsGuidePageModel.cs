using Galtadex.Mobile;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Empty parameter; the guide page needs no input.
    /// </summary>
    public class ProjectsGuidePageModelParameter
    {
    }

    /// <summary>
    /// Help overlay for the projects page. ProjectsPageModel shows it while ShowProjectsScreenHelp
    /// is set and clears the setting itself; this page model only closes the overlay when the
    /// screen is tapped.
    /// </summary>
    public class ProjectsGuidePageModel : FreshBasePageModel<ProjectsGuidePageModelParameter>
    {
        public IRelayCommand ClosePopup => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopPopup();
        }, () => IsProcessingInput);
    }
}
