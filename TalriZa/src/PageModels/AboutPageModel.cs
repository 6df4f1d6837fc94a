using Galtadex.Mobile;
using TalriZa.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
    /// <summary>
    /// About page model.
    /// </summary>
    public class AboutPageModel : FreshBasePageModel<AboutPageModelParameter>
    {
        IApplicationInfoService _applicationInfoService;
        IIndexingService _indexingService;

        /// <summary>
        /// Initializes a new instance of the <see cref="TalriZa.PageModels.AboutPageModel"/> class.
        /// </summary>
        /// <param name="applicationInfoService">Application info service.</param>
        /// <param name="indexingService">Indexing service.</param>
        public AboutPageModel(IApplicationInfoService applicationInfoService, IIndexingService indexingService)
        {
            _applicationInfoService = applicationInfoService;
            _indexingService = indexingService;
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version => _applicationInfoService.AppVersionName;

        /// <summary>
        /// Gets the show website command.
        /// </summary>
        /// <value>The show website command.</value>
        public IRelayCommand ShowWebsiteCommand => AddCommand(() => Device.OpenUri(new Uri("http://www.vendor.example/en")));

        /// <summary>
        /// Gets the show privacy policy command.
        /// </summary>
        /// <value>The show privacy policy command.</value>
        public IRelayCommand ShowPrivacyPolicyCommand => AddCommand(() => Device.OpenUri(new Uri("http://www.vendor.example/en/privacy-policy.html")));

        /// <summary>
        /// Gets the force reindex command.
        /// </summary>
        /// <value>The force reindex command.</value>
        public IRelayCommand ForceReindexCommand => AddAsyncCommand(async () =>
        {
            // The busy indicator is shown before the rebuild and hidden only after the awaited
            // work finishes; an exception would skip hiding it.
            ShowBusy = true;
            // The rebuild runs on a worker thread so the UI thread stays free to show the busy
            // indicator.
            await Task.Run(() =>
            {
                // The meaning of the four flags comes from the indexing service and is not shown
                // here.
                _indexingService.Initialise(false, false, true, true);
            });
            ShowBusy = false;
        });
    }

    /// <summary>
    /// Parameter for about page model.
    /// </summary>
    public class AboutPageModelParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TalriZa.PageModels.AboutPageModelParameter"/> class.
        /// </summary>
        public AboutPageModelParameter()
        {
        }
    }
}
