using System.IO;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Services;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Chooses the logo printed on standard reports: none, a custom image picked from the gallery,
    /// or the Galtadex logo. Both the type and the custom image are written straight through to
    /// the settings.
    /// </summary>
    public class StandardReportLogoPageModel : FreshBasePageModel<StandardReportLogoPageModelParameter>
    {
        private const int BufferLength = 16384;

        /// <summary>
        /// Longest side, in pixels, a custom logo is stored at.
        /// </summary>
        private const float MaxLogoSize = 1024f;

        /// <summary>
        /// The image the Galtadex choice shows, the same one the main menu shows.
        /// </summary>
        private const string GaltadexLogo = "galtadex.png";

        private IMedia _media;
        private ISettingsService _settingsService;

        public StandardReportLogoPageModel(ISettingsService settingsService, IMedia media)
        {
            _settingsService = settingsService;
            _media = media;
        }

        /// <summary>
        /// Only a custom logo has an image to choose.
        /// </summary>
        public bool CanChooseLogo => SelectedLogoType == StandardReportLogoTypes.Custom;

        public IRelayCommand ChooseLogoCommand => AddAsyncCommand(async () =>
        {
            MediaFile mediaFile = await _media.PickPhotoAsync();
            if (mediaFile != null)
            {
                byte[] buffer = new byte[BufferLength];
                using (var stream = new MemoryStream())
                {
                    int readBytes;
                    using (var chosenImage = mediaFile.GetStream())
                    {
                        while ((readBytes = chosenImage.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, readBytes);
                        }
                    }

                    _settingsService.CustomReportLogo = ImageHelper.ResizeImage(stream.ToArray(), MaxLogoSize);
                }

                RaisePropertyChanged(nameof(Logo));
            }
        }, () => IsProcessingInput && CanChooseLogo);

        /// <summary>
        /// The logo the current type prints: nothing for None, the stored image for Custom (nothing
        /// until one is chosen), the Galtadex logo for Galtadex.
        /// </summary>
        public ImageSource Logo
        {
            get
            {
                switch (SelectedLogoType)
                {
                    case StandardReportLogoTypes.Custom:
                        var image = _settingsService.CustomReportLogo;
                        if (image == null)
                        {
                            return null;
                        }

                        // A new stream for each load, so the image can be read more than once.
                        return ImageSource.FromStream(() => new MemoryStream(image));
                    case StandardReportLogoTypes.Galtadex:
                        return ImageSource.FromFile(GaltadexLogo);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Bound to the segmented buttons (None, Custom, Galtadex, in the enum's order).
        /// </summary>
        public StandardReportLogoTypes SelectedLogoType
        {
            get => _settingsService.StandardReportLogoType;
            set
            {
                if (SelectedLogoType == value)
                {
                    return;
                }

                _settingsService.StandardReportLogoType = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(Logo));
                RaisePropertyChanged(nameof(CanChooseLogo));
                ChooseLogoCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Carries no data; the page reads the logo settings itself.
    /// </summary>
    public class StandardReportLogoPageModelParameter
    {
        public StandardReportLogoPageModelParameter()
        {
        }
    }
}
