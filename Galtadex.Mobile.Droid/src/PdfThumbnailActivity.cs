/*
 * Shows a PDF's pages as a three-column grid of thumbnails and returns the tapped page to the
 * activity that started it. The caller passes the file path and current page as intent extras. A
 * tap sends the index back with Result.Ok, and the home button sends Result.Canceled. A second
 * class holds zoom scale and duration defaults.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Galtadex.Mobile.Droid
{
    [Activity(Label = "PdfThumbnailActivity", Exported = false)]
    public class PdfThumbnailActivity : Activity
    {
        /// <summary>
        /// These keys are shared with the caller: the first two are read from the starting intent
        /// and ResultPageIndex is written to the result intent.
        /// </summary>
        public const string CurrentPageIndex = "CurrentPageIndex";
        public const string PathId = "Path";
        public const string ResultPageIndex = "SelectedPageIndex";

        private Android.Widget.GridView _gridView;
        private PdfThumbnailAdapter _adapter;

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                var intent = new Intent();
                SetResult(Result.Canceled, intent);
                Finish();
            }

            // Returns true for every item, so every menu item counts as handled, not only Home.
            return true;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Intent.Extras must not be null here; a missing page index reads as 0.
            var path = Intent.Extras.GetString (PathId);
            var currentPageIndex = Intent.Extras.GetInt (CurrentPageIndex);

            ActionBar.SetDisplayShowHomeEnabled (true);
            ActionBar.SetDisplayHomeAsUpEnabled (true);
            ActionBar.SetHomeButtonEnabled (true);
            Title = "";

            _gridView = new Android.Widget.GridView (this);
            _gridView.SetNumColumns (3);
            _adapter = new PdfThumbnailAdapter (this, path, currentPageIndex);

            _gridView.Adapter = _adapter;
            _gridView.ItemClick += (sender, e) =>
            {
                _adapter.SelectedIndex = e.Position;

                var intent = new Intent();
                // The grid position is the page index, so tapping the fourth cell returns 3.
                intent.PutExtra (ResultPageIndex, e.Position);
                SetResult (Result.Ok, intent);
                Finish ();
            };

            _gridView.SmoothScrollToPosition (currentPageIndex);

            SetContentView (_gridView);

            GC.Collect (int.MaxValue, GCCollectionMode.Forced);
        }

        protected override void OnDestroy()
        {
            // The adapter is detached before it is disposed, so the grid does not use a disposed
            // adapter.
            _gridView.Adapter = null;
            _adapter.Dispose ();
            _adapter = null;

            GC.Collect (int.MaxValue, GCCollectionMode.Forced);

            base.OnDestroy ();
        }
    }


    public  class IPhotoViewConstants
     {
         public IPhotoViewConstants()
		 {
		 }

	        /// <summary>
	        /// Minimum, middle and maximum scale factors (1.0, 1.75 and 3.0), with the zoom
	        /// duration below.
	        /// </summary>
	        public static readonly float DEFAULT_MAX_SCALE = 3.0f;

	        public static readonly float DEFAULT_MID_SCALE = 1.75f;

	        public static readonly float DEFAULT_MIN_SCALE = 1.0f;

	        public static readonly int DEFAULT_ZOOM_DURATION = 200;
    }
}
