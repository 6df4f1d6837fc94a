/*
 * Builds three templates in code for the duplex batch live-reading page: a bold, centered, orange
 * title label bound to "Text"; a list cell with a grey label bound to "Column"; and a list cell
 * that puts a bold "Header" label and a right-aligned "Value" label side by side. Each factory
 * returns a new object on every call, which matches the parameterless factory shape that
 * DataTemplate accepts. The bindings resolve against each item's binding context, so bound items
 * need properties with those names.
 */
using TalriZa.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galtadex.Mobile;
using TalriZa.Converters;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DuplexBatchLiveReadingPage : FreshBasePage
	{
		/// <summary>
		/// Returns a bare label rather than a ViewCell, unlike the other two factories.
		/// </summary>
		static object CreateTitleLabel ()
		{
			var label = new MycoLabel ();
			label.SetValue (MycoView.HorizontalOptionsProperty, LayoutOptions.Fill);
			label.SetValue (MycoLabel.FontAttributesProperty, FontAttributes.Bold);
			label.SetValue (MycoLabel.FontSizeProperty, 15);
			label.SetValue (MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
			label.SetBinding (MycoLabel.TextProperty, new Binding ("Text"));
			label.SetValue (MycoLabel.TextColorProperty, Helpers.ColorHelper.GaltadexOrange);
			label.SetValue (MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
			return label;
		}

		static object CreateColumnCell ()
		{
			var container = new MycoContainer ();
			container.SetValue (View.MarginProperty, new Thickness (5, 0, 5, 0));
			Color background;
			// iOS gets white, Android gets transparent, and any other platform keeps the default
			// color.
			if (Device.RuntimePlatform == Device.iOS)
				background = Color.White;
			else if (Device.RuntimePlatform == Device.Android)
				background = Color.Transparent;
			else
				background = Color.Default;
			container.SetValue (VisualElement.BackgroundColorProperty, background);

			var label = new MycoLabel ();
			// A fixed height of 25 keeps every column row the same size whatever its text.
			label.SetValue (MycoView.HeightRequestProperty, 25d);
			label.SetValue (MycoLabel.FontSizeProperty, 14);
			label.SetBinding (MycoLabel.TextProperty, new Binding ("Column"));
			label.SetValue (MycoLabel.TextColorProperty, Color.FromRgb (170, 170, 170));
			label.SetValue (MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);

			container.SetValue (MycoContainer.ContentProperty, label);
			return new ViewCell { View = container };
		}

		static object CreateHeaderValueCell ()
		{
			var container = new MycoContainer ();
			container.SetValue (View.MarginProperty, new Thickness (5, 0, 5, 0));

			var grid = new MycoGrid ();
			// A single fixed row of 20 units; the two star columns split the width equally, so a
			// 300-unit cell gives 150 to each label.
			grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (20) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });

			var header = new MycoLabel ();
			header.SetValue (MycoGrid.RowProperty, 0);
			header.SetValue (MycoGrid.ColumnProperty, 0);
			header.SetValue (MycoLabel.FontAttributesProperty, FontAttributes.Bold);
			header.SetValue (MycoLabel.FontSizeProperty, 14);
			header.SetBinding (MycoLabel.TextProperty, new Binding ("Header"));
			header.SetValue (MycoLabel.TextColorProperty, Color.FromRgb (51, 51, 51));
			header.SetValue (MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
			grid.Children.Add (header);

			var value = new MycoLabel ();
			value.SetValue (MycoGrid.RowProperty, 0);
			value.SetValue (MycoGrid.ColumnProperty, 1);
			value.SetValue (MycoLabel.FontSizeProperty, 14);
			// End alignment pushes the value against the right edge of its half, opposite the
			// header.
			value.SetValue (MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.End);
			value.SetBinding (MycoLabel.TextProperty, new Binding ("Value"));
			value.SetValue (MycoLabel.TextColorProperty, Color.FromRgb (51, 51, 51));
			value.SetValue (MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
			grid.Children.Add (value);

			container.SetValue (MycoContainer.ContentProperty, grid);
			// Wrapping the grid in a ViewCell lets a ListView use this template as a row.
			return new ViewCell { View = container };
		}
	}
}
