/*
 * Builds the Xamarin.Forms data templates this page uses for its reading list: a bold, centered
 * title bound to Text, a grey column-name cell bound to Column, and a two-column row bound to
 * Header and Value. Each template wraps a factory, so every item gets its own new views. The
 * static colors are shared across the three templates to keep the styling consistent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Galtadex.Mobile;

namespace TalriZa.Pages
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SurfaceProfileBatchLiveReadingPage : FreshBasePage
  {
    private static readonly Color TitleColor = Helpers.ColorHelper.GaltadexOrange;
    private static readonly Color ColumnColor = Color.FromRgb(0xAA, 0xAA, 0xAA);
    private static readonly Color ValueColor = Color.FromRgb(0x33, 0x33, 0x33);

    /// <summary>
    /// Android gets a transparent background and iOS gets white. On any other platform,
    /// default(Color) is returned, which leaves the background unset.
    /// </summary>
    private static Color CellBackgroundColor
    {
      get
      {
        if (Device.RuntimePlatform == Device.Android)
          return Color.Transparent;
        if (Device.RuntimePlatform == Device.iOS)
          return Color.White;
        return default(Color);
      }
    }

    private static DataTemplate CreateTitleTemplate()
    {
      // The title template returns the label itself rather than wrapping it in a ViewCell, as the
      // two cell templates below do.
      return new DataTemplate(() =>
      {
        var label = new MycoLabel
        {
          HorizontalOptions = LayoutOptions.Fill,
          FontAttributes = FontAttributes.Bold,
          FontSize = 15,
          HorizontalTextAlignment = TextAlignment.Center,
          TextColor = TitleColor,
          VerticalTextAlignment = TextAlignment.Center
        };
        label.SetBinding(MycoLabel.TextProperty, "Text");
        return label;
      });
    }

    private static DataTemplate CreateColumnCellTemplate()
    {
      return new DataTemplate(() =>
      {
        var label = new MycoLabel
        {
          HeightRequest = 25d,
          FontSize = 14,
          TextColor = ColumnColor,
          VerticalTextAlignment = TextAlignment.Center
        };
        // The horizontal margin of 5 on each side matches the one used by the header/value cell,
        // so their text lines up.
        label.SetBinding(MycoLabel.TextProperty, "Column");

        var container = new MycoContainer
        {
          Margin = new Thickness(5, 0, 5, 0),
          BackgroundColor = CellBackgroundColor,
          Content = label
        };

        return new ViewCell { View = container };
      });
    }

    private static DataTemplate CreateHeaderValueCellTemplate()
    {
      return new DataTemplate(() =>
      {
        var grid = new MycoGrid();
        // There is one fixed row 20 units high and two equal star columns, so the header fills the
        // left half and the end-aligned value fills the right half.
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        var headerLabel = new MycoLabel
        {
          FontAttributes = FontAttributes.Bold,
          FontSize = 14,
          TextColor = ValueColor,
          VerticalTextAlignment = TextAlignment.Center
        };
        headerLabel.SetValue(MycoGrid.RowProperty, 0);
        headerLabel.SetValue(MycoGrid.ColumnProperty, 0);
        headerLabel.SetBinding(MycoLabel.TextProperty, "Header");
        grid.Children.Add(headerLabel);

        var valueLabel = new MycoLabel
        {
          FontSize = 14,
          HorizontalTextAlignment = TextAlignment.End,
          TextColor = ValueColor,
          VerticalTextAlignment = TextAlignment.Center
        };
        valueLabel.SetValue(MycoGrid.RowProperty, 0);
        valueLabel.SetValue(MycoGrid.ColumnProperty, 1);
        valueLabel.SetBinding(MycoLabel.TextProperty, "Value");
        grid.Children.Add(valueLabel);

        // Unlike the column cell, this container sets no background color.
        var container = new MycoContainer
        {
          Margin = new Thickness(5, 0, 5, 0),
          Content = grid
        };

        return new ViewCell { View = container };
      });
    }
  }
}
