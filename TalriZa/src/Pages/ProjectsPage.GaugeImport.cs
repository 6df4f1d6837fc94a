/*
 * Lets the view model open three import screens as modal pages, offers a sheet of project column
 * filters, and runs pull-to-refresh on the project list. The constructor hands the view model
 * three page methods, so the view model only calls its EnumeratorImport, GageImport and
 * AddEnumeratorGages delegates with a project id and never builds pages itself. Each filter choice
 * and each refresh goes back to the same ProjectsViewModel, taken from BindingContext.
 */
using Acr.UserDialogs;
using TalriZa.busines;
using TalriZa.logic;
using TalriZa.model;
using TalriZa.model.webservice;
using TalriZa.utils;
using TalriZa.viewmodels;
using Galtadex.Mobile;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.Threading.Tasks;
using TalriZa.webservice;
using TalriZa.Utils;
using I18NPortable;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static TalriZa.viewmodels.ProjectsViewModel;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectsPage : FreshBasePage
    {
        /// <summary>
        /// BindingContext must already be a ProjectsViewModel once InitializeComponent returns,
        /// because each "as" cast would give null and the delegate assignment would throw.
        /// </summary>
        public ProjectsPage()
        {
            InitializeComponent();

            // wire delegates
            (BindingContext as ProjectsViewModel).EnumeratorImport = ShowEnumeratorImportResult;
            (BindingContext as ProjectsViewModel).GageImport = ShowGageImportResult;
            (BindingContext as ProjectsViewModel).AddEnumeratorGages = ShowAddEnumeratorGagesResult;
        }

        #region User Provider methods
        private async void ColumnsSetting_OnClicked(object sender, EventArgs e)
        {
            // The sheet opens only after Constants.RenderingDelayInterval has passed.
            await Task.Delay(Constants.RenderingDelayInterval);
            // Each option calls CreateAndConfigureColumnFromId with its own column constant after
            // a 100 ms timer. The timer callback returns false, so it runs once. Cancel only
            // closes the sheet.
            UserDialogs.Instance.ActionSheet(new ActionSheetConfig()
                                             .SetCancel()
                                             .Add("projects_name_filter".Translate(), () => { Device.StartTimer(TimeSpan.FromMilliseconds(100), () => { (BindingContext as ProjectsViewModel).CreateAndConfigureColumnFromId(Constants.PROJECTS_COLUMN_NAME); return false; }); }, "filter.png")
                                             .Add("projects_last_modified_filter".Translate(), () => { Device.StartTimer(TimeSpan.FromMilliseconds(100), () => { (BindingContext as ProjectsViewModel).CreateAndConfigureColumnFromId(Constants.PROJECTS_COLUMN_LAST_MODIFIED); return false; }); }, "filter.png")
                                             .Add("projects_last_modified_by_filter".Translate(), () => { Device.StartTimer(TimeSpan.FromMilliseconds(100), () => { (BindingContext as ProjectsViewModel).CreateAndConfigureColumnFromId(Constants.PROJECTS_COLUMN_LAST_MODIFIED_BY); return false; }); }, "filter.png")
                                             .Add("projects_drive_name_filter".Translate(), () => { Device.StartTimer(TimeSpan.FromMilliseconds(100), () => { (BindingContext as ProjectsViewModel).CreateAndConfigureColumnFromId(Constants.PROJECTS_COLUMN_NAME_ON_DRIVE); return false; }); }, "filter.png")
                                             .Add("projects_drive_bug_nr_filter".Translate(), () => { Device.StartTimer(TimeSpan.FromMilliseconds(100), () => { (BindingContext as ProjectsViewModel).CreateAndConfigureColumnFromId(Constants.PROJECTS_COLUMN_BUG_NR); return false; }); }, "filter.png")
                                             .Add("projects_drive_thread_distance_filter".Translate(), () => { Device.StartTimer(TimeSpan.FromMilliseconds(100), () => { (BindingContext as ProjectsViewModel).CreateAndConfigureColumnFromId(Constants.PROJECTS_COLUMN_THREAD_DISTANCE); return false; }); }, "filter.png"));
        }

        #endregion
        #region Event handlers

        private async void ListView_OnRefresh(object sender, EventArgs e)
        {
            var page = this;
            var lv = sender as MycoSafeListView;
            var vm = (BindingContext as ProjectsViewModel);

            // ProjectsUpdate returns the string "OK" on success. Any other string is treated as an
            // error message.
            var res = await vm.ProjectsUpdate();

            // EndRefresh is called in both cases, so the pull-to-refresh indicator stops before
            // any alert is shown.
            lv.EndRefresh();
            // The returned string becomes the alert body, so the user sees the view model's own
            // message.
            if (res != "OK") await page.DisplayAlert("error".Translate(), res, "button_ok".Translate());
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The modal is pushed on Application.Current.MainPage's navigation, not this page's. The
        /// task is not awaited, so the method returns before the push completes.
        /// </summary>
        private void ShowEnumeratorImportResult(string projectId, bool retrieveGages)
        {

            // retrieveGages is passed unchanged to EnumeratorImportPage, wrapped in a
            // NavigationPage.
            Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new EnumeratorImportPage(projectId, retrieveGages)));
        }
        private void ShowGageImportResult(string projectId)
        {

            // This opens GageImportPage in the same way, modal and wrapped in a NavigationPage.
            Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new GageImportPage(projectId)));
        }
        private void ShowAddEnumeratorGagesResult(string projectId)
        {

            // This opens EnumeratorAddGagesPage the same way for the project whose id the view
            // model supplies.
            Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new EnumeratorAddGagesPage(projectId)));
        }
        #endregion
    }
}
