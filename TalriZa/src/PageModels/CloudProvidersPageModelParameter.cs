/*
 * Empty parameter type used when navigating to the cloud providers page; it carries no data.
 */
using TalriZa.Services;
using TalriZa.Model;
using TalriZa.Helpers;
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using TalriZa.MVVM;
using TalriZa.Portable;

namespace TalriZa.PageModels
{
    public class CloudProvidersPageModelParameter
    {
    }
}
