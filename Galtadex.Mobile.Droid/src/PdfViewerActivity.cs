/*
 * Shows a PDF, whose path comes in the launching intent's extras, as a full-screen pager with a
 * page-counter label laid over its bottom edge. The action bar has three items: open a thumbnail
 * screen, send the file by email, or print it. The thumbnail screen gets the path and the current
 * page index and is started for a result; when it answers Ok, OnActivityResult jumps the pager to
 * the chosen page. OnCreate sets _path and _pdfViewPager, and the menu, result and destroy
 * handlers read them afterwards. Printing copies the file's bytes as they are through the nested
 * print adapter.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Print;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.IO;
using Java.Lang;
using Exception = System.Exception;
using IOException = Java.IO.IOException;

namespace Galtadex.Mobile.Droid
{
	[Activity(Label = "PdfViewerActivity", Exported = false)]
	public class PdfViewerActivity : Activity
	{
		/// <summary>
		/// Extra key under which both this activity and the thumbnail screen receive the PDF path.
		/// </summary>
		public const string PathId = "Path";
		/// <summary>
		/// Request code that OnActivityResult matches to recognise the thumbnail screen's reply.
		/// </summary>
		public const int ThumbnailPageRequest = 1;
		TextView _currentPage;

		string _path;

		PdfViewPager _pdfViewPager;

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			base.OnCreateOptionsMenu(menu);

			// Item ids 0, 1 and 2 are the cases switched on in OnOptionsItemSelected, so a change
			// here must be matched there. The titles are empty, so only the icons show.
			var item = menu.Add(0, 0, 0, "");
			item.SetIcon(Resource.Drawable.thumbs);
			item.SetShowAsAction(ShowAsAction.Always);

			var item2 = menu.Add(0, 1, 1, "");
			item2.SetIcon(Resource.Drawable.email);
			item2.SetShowAsAction(ShowAsAction.Always);

			var item3 = menu.Add(0, 2, 2, "");
			item3.SetIcon(Resource.Drawable.print);
			item3.SetShowAsAction(ShowAsAction.Always);

			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case 0:
					var intentThumb = new Intent(this, typeof(PdfThumbnailActivity));
					intentThumb.PutExtra(PathId, _path);
					// The thumbnail screen receives the zero-based pager index.
					intentThumb.PutExtra("CurrentPageIndex", _pdfViewPager.CurrentItem);
					StartActivityForResult(intentThumb, ThumbnailPageRequest);

					break;
				case 1:
				{
					// The send intent carries only the PDF as an attachment and leaves address,
					// subject and body empty for the user to fill in.
					var emailIntent = new Intent(Intent.ActionSendMultiple);
					emailIntent.SetType("text/plain");
					emailIntent.PutExtra(Intent.ExtraEmail, new[] {string.Empty});
					emailIntent.PutExtra(Intent.ExtraSubject, string.Empty);
					emailIntent.PutExtra(Intent.ExtraText, string.Empty);
					emailIntent.AddAttachments(new []{_path});

					var chooserIntent = Intent.CreateChooser(emailIntent, "Email");
					// NewTask is required because the chooser is started from the application
					// context rather than from this activity.
					chooserIntent.SetFlags(ActivityFlags.NewTask);
					Application.Context.StartActivity(chooserIntent);

					break;
				}
				case 2:
					var printManager = (PrintManager) GetSystemService(PrintService);
					// The print job is named after the file name, extension included.
					var jobName = Path.GetFileName(_path);
					printManager.Print(jobName, new PdfPrintDocumentAdapter(_path), null);
					break;
				default:
					// The Up arrow enabled in OnCreate arrives here. It closes the screen with
					// Canceled, so a caller waiting for a result sees no selection.
					if (item.ItemId == Android.Resource.Id.Home)
					{
						var result = new Intent();
						SetResult(Result.Canceled, result);
						Finish();
					}

					break;
			}

			return true;
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			if (requestCode == ThumbnailPageRequest
				&& resultCode == Result.Ok)
			{
				// Falls back to page 0 if the reply carries no index.
				int pageIndex = data.GetIntExtra("SelectedPageIndex", 0);
				_pdfViewPager.SetCurrentItem(pageIndex, false);
			}
		}

		protected override void OnDestroy()
		{
			// The adapter is detached from the pager before it is disposed, so the pager never
			// holds a disposed adapter.
			var adapter = _pdfViewPager.Adapter as PdfPagerAdapter;
			if (adapter != null)
			{
				_pdfViewPager.Adapter = null;
				adapter.Dispose();
			}

			// A generation above the maximum makes this a forced collection of all generations
			// once the adapter is released.
			System.GC.Collect(int.MaxValue, GCCollectionMode.Forced);
			base.OnDestroy();
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			ActionBar.SetDisplayShowHomeEnabled(true);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			ActionBar.SetHomeButtonEnabled(true);

			var layout = new RelativeLayout(this);

			// The launching intent must carry the path under PathId; every later handler reads it
			// from _path.
			_path = Intent.Extras.GetString(PathId);
			_pdfViewPager = new PdfViewPager(this, _path);
			_pdfViewPager.LayoutParameters = new RelativeLayout.LayoutParams(
				ViewGroup.LayoutParams.MatchParent,
				ViewGroup.LayoutParams.MatchParent);

			_currentPage = new TextView(this);
			// The label is 100 by 30 dp, centred at the bottom with a 10 dp margin; ApplyDimension
			// converts dp to pixels for the current screen density.
			int w = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 100, Resources.DisplayMetrics);
			int h = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 30, Resources.DisplayMetrics);
			var lp = new RelativeLayout.LayoutParams(w, h);
			lp.AddRule(LayoutRules.AlignParentBottom);
			lp.AddRule(LayoutRules.CenterHorizontal);
			lp.BottomMargin = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 10, Resources.DisplayMetrics);
			_currentPage.LayoutParameters = lp;
			_currentPage.SetBackgroundColor(Android.Graphics.Color.Black);
			_currentPage.SetTextColor(Android.Graphics.Color.White);
			_currentPage.Alpha = 0.5f;
			_currentPage.Gravity = GravityFlags.Center;
			_currentPage.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
			_currentPage.SetSingleLine(true);
			// The label is refreshed on every scroll callback, not only once a page settles.
			_pdfViewPager.PageScrolled += (sender, e) => { UpdatePageLabel(); };

			layout.AddView(_pdfViewPager);
			layout.AddView(_currentPage);

			UpdatePageLabel();

			Title = Path.GetFileName(_path);
			SetContentView(layout);

			System.GC.Collect(int.MaxValue, GCCollectionMode.Forced);
		}

		private void UpdatePageLabel()
		{
			// CurrentItem is zero-based, so adding 1 gives the page number people read; index 2 of
			// a 10-page file shows "3 / 10".
			_currentPage.Text = string.Format("{0} / {1}", _pdfViewPager.CurrentItem + 1, _pdfViewPager.Adapter.Count);
		}

		/// <summary>
		/// Print adapter that reports the file as a document and copies its bytes unchanged to the
		/// print destination.
		/// </summary>
		public class PdfPrintDocumentAdapter : PrintDocumentAdapter
		{
			string _filePath;

			public PdfPrintDocumentAdapter(string filePath)
			{
				_filePath = filePath;
			}

			public override void OnLayout(PrintAttributes oldAttributes,
				PrintAttributes newAttributes, CancellationSignal cancellationSignal,
				LayoutResultCallback callback, Bundle extras)
			{
				if (cancellationSignal.IsCanceled)
				{
					callback.OnLayoutCancelled();
					return;
				}

				// The document is named after the file without its extension; passing true to
				// OnLayoutFinished reports the layout as changed.
				var builder = new PrintDocumentInfo.Builder(Path.GetFileNameWithoutExtension(_filePath));
				builder.SetContentType(PrintContentType.Document);

				var info = builder.Build();
				callback.OnLayoutFinished(info, true);
			}

			public override void OnWrite(PageRange[] pages,
				ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback)
			{
				InputStream input = null;
				OutputStream output = null;

				try
				{
					input = new FileInputStream(_filePath);
					output = new FileOutputStream(destination.FileDescriptor);

					// Copies in 1 KB chunks. Read returns -1 at end of file, which ends the loop.
					byte[] buf = new byte[1024];
					int bytesRead;

					while ((bytesRead = input.Read(buf)) > 0)
					{
						output.Write(buf, 0, bytesRead);
					}

					// Reports all pages written whatever ranges were asked for, since the whole
					// file is copied.
					callback.OnWriteFinished(new[] {PageRange.AllPages});
				}
				catch (Java.IO.FileNotFoundException e)
				{
					callback.OnWriteFailed(e.Message);
				}
				catch (Exception e)
				{
					callback.OnWriteFailed(e.Message);
				}
				finally
				{
					// Both streams are closed whether the copy succeeded or failed.
					try
					{
						input?.Close();
						output?.Close();
					}
					catch (IOException e)
					{
						e.PrintStackTrace();
					}
				}
			}
		}
	}
}
