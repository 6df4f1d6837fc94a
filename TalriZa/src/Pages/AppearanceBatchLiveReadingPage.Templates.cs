/*
 * Builds the view trees for three list templates: a bold centered title, a single gray column
 * label, and a header/value row. Each method creates new views on every call, so no two items
 * share an instance. Text comes from bindings on the item's Text, Column, Header and Value
 * properties, which are resolved against whatever binding context each view gets.
 */
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class AppearanceBatchLiveReadingPage : FreshBasePage
    {
        /// <summary>
        /// Produces a bare label with no cell wrapper, unlike the other two templates, which wrap
        /// their content in a ViewCell.
        /// </summary>
        private static object LoadTitleTemplate()
        {
            var label = new MycoLabel();
            label.SetValue(MycoLabel.FontAttributesProperty, FontAttributes.Bold);
            label.SetValue(MycoLabel.FontSizeProperty, 15);
            label.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Fill);
            label.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
            label.SetBinding(MycoLabel.TextProperty, new Binding("Text"));
            label.SetValue(MycoLabel.TextColorProperty, Helpers.ColorHelper.GaltadexOrange);
            label.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
            return label;
        }

        private static object LoadColumnTemplate()
        {
            var container = new MycoContainer();
            // Thickness takes left, top, right, bottom, so this gives a 5-unit inset on the sides
            // only.
            container.SetValue(View.MarginProperty, new Thickness(5, 0, 5, 0));
            var background = new OnPlatform<Color>
            {
                Android = Color.Transparent,
                iOS = Color.White
            };
            // The cast uses OnPlatform's implicit conversion, which picks the value for the
            // running platform: transparent on Android and white on iOS.
            container.SetValue(VisualElement.BackgroundColorProperty, (Color)background);

            var label = new MycoLabel();
            label.SetValue(MycoLabel.FontSizeProperty, 14);
            // The literal is written as 25d because height requests are doubles, and an int here
            // would not match the property's type.
            label.SetValue(MycoView.HeightRequestProperty, 25d);
            label.SetBinding(MycoLabel.TextProperty, new Binding("Column"));
            label.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#AAAAAA"));
            label.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);

            container.SetValue(MycoContainer.ContentProperty, label);
            return new ViewCell { View = container };
        }

        private static object LoadHeaderValueTemplate()
        {
            var container = new MycoContainer();
            container.SetValue(View.MarginProperty, new Thickness(5, 0, 5, 0));

            var grid = new MycoGrid();
            // There is a single fixed 20-unit row, so a header or value that wraps past one line
            // is clipped rather than growing the cell.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // Two star columns split the width evenly, with the header on the left half and the
            // value on the right.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var headerLabel = new MycoLabel();
            headerLabel.SetValue(MycoGrid.ColumnProperty, 0);
            headerLabel.SetValue(MycoGrid.RowProperty, 0);
            headerLabel.SetValue(MycoLabel.FontAttributesProperty, FontAttributes.Bold);
            headerLabel.SetValue(MycoLabel.FontSizeProperty, 14);
            headerLabel.SetBinding(MycoLabel.TextProperty, new Binding("Header"));
            headerLabel.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#333333"));
            headerLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
            grid.Children.Add(headerLabel);

            var valueLabel = new MycoLabel();
            valueLabel.SetValue(MycoGrid.ColumnProperty, 1);
            valueLabel.SetValue(MycoGrid.RowProperty, 0);
            valueLabel.SetValue(MycoLabel.FontSizeProperty, 14);
            // End alignment pushes the value against the right margin, while the header stays at
            // the start of its column.
            valueLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.End);
            valueLabel.SetBinding(MycoLabel.TextProperty, new Binding("Value"));
            valueLabel.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#333333"));
            valueLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
            grid.Children.Add(valueLabel);

            container.SetValue(MycoContainer.ContentProperty, grid);
            return new ViewCell { View = container };
        }
    }
}
