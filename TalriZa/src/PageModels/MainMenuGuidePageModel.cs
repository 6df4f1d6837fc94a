using Galtadex.Mobile;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Empty parameter; the guide page needs no input.
    /// </summary>
    public class MainMenuGuidePageModelParameter
    {
    }

    /// <summary>
    /// Help overlay for the main menu. MainMenuPageModel shows it while ShowMainScreenHelp is set
    /// and clears the setting itself, so this page model only has to close the overlay when the
    /// screen is tapped.
    /// </summary>
    public class MainMenuGuidePageModel : FreshBasePageModel<MainMenuGuidePageModelParameter>
    {
        public MainMenuGuidePageModel()
        {
        }

        public IRelayCommand ClosePopup => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopPopup();
        }, () => IsProcessingInput);
    }
}
