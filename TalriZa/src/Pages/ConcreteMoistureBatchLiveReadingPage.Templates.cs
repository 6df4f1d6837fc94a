/*
 * Builds, in code, the data templates for the page's live-reading lists, each creating fresh views
 * whenever the template is instantiated. The title template returns a bold, centered, orange label
 * bound to the item's "Text". The column and reading templates wrap their views in a side-margined
 * container inside a ViewCell. The column template shows a grey label bound to "Column" on a
 * background chosen per platform. The reading template places a bold "Header" and a right-aligned
 * "Value" side by side.
 */
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
	public partial class ConcreteMoistureBatchLiveReadingPage : FreshBasePage
    {
        public ConcreteMoistureBatchLiveReadingPage ()
		{
			// Loads the elements declared in the page's XAML; it must run before any of them are
			// used.
			InitializeComponent ();
		}

		private DataTemplate CreateTitleTemplate ()
		{
			// Unlike the other two templates, this returns the label itself rather than a
			// ViewCell.
			return new DataTemplate (() =>
			{
				var label = new MycoLabel ();
				label.FontAttributes = FontAttributes.Bold;
				label.FontSize = 15;
				label.HorizontalOptions = LayoutOptions.Fill;
				label.HorizontalTextAlignment = TextAlignment.Center;
				label.SetBinding (MycoLabel.TextProperty, "Text");
				label.TextColor = Helpers.ColorHelper.GaltadexOrange;
				label.VerticalTextAlignment = TextAlignment.Center;
				return label;
			});
		}

		private DataTemplate CreateColumnTemplate ()
		{
			return new DataTemplate (() =>
			{
				var container = new MycoContainer ();
				container.Margin = new Thickness (5, 0, 5, 0);
				// Only the column template sets a platform-specific background; reading cells keep
				// the container default.
				container.BackgroundColor = GetCellBackgroundColor ();

				var label = new MycoLabel ();
				label.FontSize = 14;
				label.HeightRequest = 25;
				label.SetBinding (MycoLabel.TextProperty, "Column");
				label.TextColor = Color.FromRgb (170, 170, 170);
				label.VerticalTextAlignment = TextAlignment.Center;

				container.Content = label;
				return new ViewCell { View = container };
			});
		}

		private DataTemplate CreateReadingTemplate ()
		{
			return new DataTemplate (() =>
			{
				var container = new MycoContainer ();
				container.Margin = new Thickness (5, 0, 5, 0);

				var grid = new MycoGrid ();
				// A single 20-unit row, with two star columns splitting the width evenly: a
				// 300-wide cell gives 150 to each.
				grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (20) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });

				var headerLabel = new MycoLabel ();
				headerLabel.SetValue (MycoGrid.ColumnProperty, 0);
				headerLabel.SetValue (MycoGrid.RowProperty, 0);
				headerLabel.FontAttributes = FontAttributes.Bold;
				headerLabel.FontSize = 14;
				headerLabel.SetBinding (MycoLabel.TextProperty, "Header");
				headerLabel.TextColor = Color.FromRgb (51, 51, 51);
				headerLabel.VerticalTextAlignment = TextAlignment.Center;
				grid.Children.Add (headerLabel);

				var valueLabel = new MycoLabel ();
				valueLabel.SetValue (MycoGrid.ColumnProperty, 1);
				valueLabel.SetValue (MycoGrid.RowProperty, 0);
				valueLabel.FontSize = 14;
				valueLabel.HorizontalTextAlignment = TextAlignment.End;
				valueLabel.SetBinding (MycoLabel.TextProperty, "Value");
				valueLabel.TextColor = Color.FromRgb (51, 51, 51);
				valueLabel.VerticalTextAlignment = TextAlignment.Center;
				grid.Children.Add (valueLabel);

				container.Content = grid;
				return new ViewCell { View = container };
			});
		}

		private static Color GetCellBackgroundColor ()
		{
			// Android gets Transparent and iOS White; any other platform falls back to
			// Color.Default.
			switch (Device.RuntimePlatform)
			{
				case Device.Android:
					return Color.Transparent;
				case Device.iOS:
					return Color.White;
				default:
					return Color.Default;
			}
		}
    }
}
