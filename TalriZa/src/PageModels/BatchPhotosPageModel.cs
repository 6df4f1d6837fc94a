using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Helpers;
using TalriZa.Model;
using TalriZa.Services;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
    /// <summary>
    /// The photos tab: the batch's photos in order; new ones are taken or chosen through IMedia,
    /// made at most 1024 pixels on their longer side and kept in the batch, which saves them with
    /// it. A tapped photo opens in the photo browser.
    /// </summary>
    public class BatchPhotosPageModel : BatchPageModel<Batch>
    {
        private const float PhotoSize = 1024f;
        private readonly IMedia _media;

        public BatchPhotosPageModel(IModelService modelService, IMedia media) : base(modelService)
        {
            _media = media;
        }

        public ObservableCollection<PhotoItem> Photos { get; } = new ObservableCollection<PhotoItem>();

        public IRelayCommand TakePhotoCommand => AddAsyncCommand(async () =>
        {
            if (_media.IsCameraAvailable)
                AddPhoto(await _media.TakePhotoAsync(new StoreCameraMediaOptions()));
        }, () => IsProcessingInput);

        public IRelayCommand SelectPhotoCommand => AddAsyncCommand(async () =>
        {
            if (_media.IsPickPhotoSupported)
                AddPhoto(await _media.PickPhotoAsync());
        }, () => IsProcessingInput);

        public IRelayCommand<PhotoItem> ViewImageCommand => AddAsyncCommand<PhotoItem>(async item =>
        {
            await CoreMethods.PushPageModel<BatchPhotoBrowsePageModel, BatchPhotoBrowsePageModelParameter>(
                new BatchPhotoBrowsePageModelParameter(Batch, Photos.IndexOf(item)), false, true);
        }, item => IsProcessingInput);

        private void AddPhoto(MediaFile media)
        {
            // A cancelled camera or gallery gives no file and changes nothing.
            if (media == null)
                return;

            byte[] data;
            using (var stream = media.GetStream())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                data = ImageHelper.ResizeImage(memory.ToArray(), PhotoSize);
            }
            Batch.AddPhoto(data, Path.GetFileNameWithoutExtension(media.Path), "");
            LoadPhotos();
        }

        private void LoadPhotos()
        {
            Photos.Clear();
            foreach (var photo in Batch.GetPhotos().OrderBy(x => x.Value.Position))
                Photos.Add(new PhotoItem(photo.Key, photo.Value.Image));
        }

        /// <summary>
        /// Reloaded on every showing, as the browser may have deleted photos.
        /// </summary>
        protected override async Task Activated()
        {
            await base.Activated();
            LoadPhotos();
        }

        public class PhotoItem
        {
            public PhotoItem(int id, byte[] data)
            {
                Id = id;
                Image = ImageSource.FromStream(() => new MemoryStream(data));
            }

            public int Id { get; }

            public ImageSource Image { get; }
        }
    }
}
