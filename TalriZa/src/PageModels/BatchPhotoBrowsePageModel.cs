/*
 * Pages through a batch's photos: Init copies them, ordered by their Position, into PhotoItems and
 * starts at the given index, each item writes note edits straight into the batch's photo, and the
 * delete command removes the shown photo from both the batch and the list. Position is the index
 * into Photos that the view shows.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Galtadex.Mobile;
using TalriZa.Model;
using Xamarin.Forms;

namespace TalriZa.PageModels
{
    public class BatchPhotoBrowsePageModelParameter
    {
        public BatchPhotoBrowsePageModelParameter(Batch batch, int position)
        {
            Batch = batch;
            Position = position;
        }

        public Batch Batch { get; }

        public int Position { get; }
    }

    /// <summary>
    /// Shows a batch's photos one at a time with their notes, which can be edited, starting at
    /// the tapped one; the shown photo can be deleted from the batch.
    /// </summary>
    public class BatchPhotoBrowsePageModel : FreshBasePageModel<BatchPhotoBrowsePageModelParameter>
    {
        private Batch _batch;
        private int _position;

        public ObservableCollection<PhotoItem> Photos { get; } = new ObservableCollection<PhotoItem>();

        public int Position
        {
            get => _position;
            set
            {
                if (_position == value)
                    return;

                _position = value;
                RaisePropertyChanged();
            }
        }

        public IRelayCommand DeleteCurrentPhotoCommand => AddCommand(() =>
        {
            // The photo goes from the batch by id and then from the list, and the position is
            // clamped: with three photos, deleting index 2 leaves two and moves to index 1;
            // deleting the last one leaves 0.
            var photo = Photos[Position];
            _batch.DeletePhoto(photo.Id);
            Photos.RemoveAt(Position);
            Position = Photos.Count == 0 ? 0 : System.Math.Min(Position, Photos.Count - 1);
        }, () => Position >= 0 && Position < Photos.Count);

        public override void Init(BatchPhotoBrowsePageModelParameter parameter)
        {
            base.Init(parameter);
            _batch = parameter.Batch;
            // Ordered as the photos tab lists them, so the index it passes points at the tapped
            // photo here.
            foreach (var photo in _batch.GetPhotos().OrderBy(x => x.Value.Position))
                Photos.Add(new PhotoItem(photo.Key, photo.Value, _batch));
            _position = parameter.Position;
        }

        public class PhotoItem
        {
            private readonly BatchPhoto _photo;
            private readonly Batch _batch;

            public PhotoItem(int id, BatchPhoto photo, Batch batch)
            {
                Id = id;
                _photo = photo;
                _batch = batch;
                // Each read of the image source gets a fresh stream over the photo's bytes.
                var data = photo.Image;
                Image = ImageSource.FromStream(() => new MemoryStream(data));
            }

            public int Id { get; }

            public ImageSource Image { get; }

            /// <summary>
            /// The photo's comment; a change is numbered so the batch saves it.
            /// </summary>
            public string Note
            {
                get => _photo.Comment;
                set
                {
                    // Rewriting the same text leaves the modification value as it is.
                    if (_photo.Comment == value)
                        return;

                    _photo.Comment = value;
                    _photo.Modified = _batch.GetNextPhotoModified();
                }
            }
        }
    }
}
