using Galtadex.Mobile;
using TalriZa.Helpers;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Page model for displaying licences
    /// </summary>
    public class LicencesPageModel : FreshBasePageModel<LicencesPageModelParameter>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TalriZa.PageModels.LicencesPageModel"/> class.
        /// </summary>
        public LicencesPageModel()
        {
        }

        /// <summary>
        /// Gets the licence text.
        /// </summary>
        /// <value>The licence text.</value>
        public string LicenceText => ResourceHelper.GetEmbeddedResourceString("licences.html");
    }
}
