/*
 * Builds Xamarin.Forms data templates in code whose labels bind to properties named Text, Column,
 * Header and Value on the item each template is applied to. The group header template yields a
 * bare label. The column and header/value templates wrap their content in a horizontally padded
 * container inside a ViewCell. Both cell templates take their background from
 * GetCellBackgroundColor, so the per-platform colour choice sits in one place. The methods are
 * static and share no state, and every run of a template's factory builds new views.
 */
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages;

public partial class DryFilmThicknessBatchLiveReadingPage : FreshBasePage
{
    private static DataTemplate CreateGroupHeaderTemplate()
    {
        // This factory returns the label itself rather than a ViewCell, so the header has no
        // container, margin or platform background.
        return new DataTemplate(() =>
        {
            var headerLabel = new MycoLabel();
            headerLabel.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Fill);
            headerLabel.SetValue(MycoLabel.FontAttributesProperty, FontAttributes.Bold);
            headerLabel.SetValue(MycoLabel.FontSizeProperty, 15);
            headerLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
            headerLabel.SetBinding(MycoLabel.TextProperty, "Text");
            headerLabel.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#F3781D"));
            headerLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
            return headerLabel;
        });
    }

    private static DataTemplate CreateColumnCellTemplate()
    {
        return new DataTemplate(() =>
        {
            var columnLabel = new MycoLabel();
            // The margin is 5 units on the left and right and 0 on the top and bottom, so text is
            // inset from the row edges without adding row height.
            var container = new MycoContainer { Margin = new Thickness(5, 0, 5, 0) };
            var cell = new ViewCell();

            // The colour is looked up each time the factory builds a cell rather than once per
            // template, which gives transparent on Android and white on iOS.
            container.SetValue(VisualElement.BackgroundColorProperty, GetCellBackgroundColor());

            columnLabel.SetValue(MycoView.HeightRequestProperty, 25d);
            columnLabel.SetValue(MycoLabel.FontSizeProperty, 14);
            columnLabel.SetBinding(MycoLabel.TextProperty, "Column");
            columnLabel.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#AAAAAA"));
            columnLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);

            container.SetValue(MycoContainer.ContentProperty, columnLabel);
            cell.View = container;
            return cell;
        });
    }

    private static DataTemplate CreateHeaderValueCellTemplate()
    {
        return new DataTemplate(() =>
        {
            var grid = new MycoGrid();
            var container = new MycoContainer { Margin = new Thickness(5, 0, 5, 0) };
            var cell = new ViewCell();

            // A single 20-unit row holds both labels side by side. The two star columns split the
            // width evenly, so a 300-unit row minus the 10 units of margin gives each label 145
            // units.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var headerLabel = new MycoLabel();
            headerLabel.SetValue(MycoGrid.RowProperty, 0);
            headerLabel.SetValue(MycoGrid.ColumnProperty, 0);
            headerLabel.SetValue(MycoLabel.FontAttributesProperty, FontAttributes.Bold);
            headerLabel.SetValue(MycoLabel.FontSizeProperty, 14);
            headerLabel.SetBinding(MycoLabel.TextProperty, "Header");
            headerLabel.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#333333"));
            headerLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
            grid.Children.Add(headerLabel);

            var valueLabel = new MycoLabel();
            valueLabel.SetValue(MycoGrid.RowProperty, 0);
            valueLabel.SetValue(MycoGrid.ColumnProperty, 1);
            valueLabel.SetValue(MycoLabel.FontSizeProperty, 14);
            // End alignment right-aligns the value within its half, keeping it apart from the bold
            // header on the left.
            valueLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.End);
            valueLabel.SetBinding(MycoLabel.TextProperty, "Value");
            valueLabel.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#333333"));
            valueLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
            grid.Children.Add(valueLabel);

            container.SetValue(MycoContainer.ContentProperty, grid);
            cell.View = container;
            return cell;
        });
    }

    private static Color GetCellBackgroundColor()
    {
        // Device.RuntimePlatform is compared against the platform name constants. Any platform
        // other than Android or iOS gets Color.Default, which leaves the background unset.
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
