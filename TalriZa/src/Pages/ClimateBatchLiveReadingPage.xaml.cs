/*
 * Builds three Xamarin.Forms DataTemplates for this page, each from a static factory method. Every
 * template wraps a lambda that creates fresh views each time the template is instantiated, so no
 * view is shared between items. The views get their text through bindings ("Text", "Column",
 * "Header", "Value") resolved against the BindingContext, usually the item the template is applied
 * to. The title template yields a bare label, while the other two wrap their content in a
 * ViewCell.
 */
namespace TalriZa.Pages
{
    using Galtadex.Mobile;
    using Xamarin.Forms;

    public partial class ClimateBatchLiveReadingPage : FreshBasePage
    {
        /// <summary>
        /// Returns the label itself rather than a ViewCell, so this template fits a host that
        /// expects a plain view, not a list cell.
        /// </summary>
        private static DataTemplate CreateTitleTemplate()
        {
            return new DataTemplate(() =>
            {
                var titleLabel = new MycoLabel();
                titleLabel.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Fill);
                titleLabel.SetValue(MycoLabel.FontAttributesProperty, FontAttributes.Bold);
                titleLabel.SetValue(MycoLabel.FontSizeProperty, 15);
                titleLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
                // The binding is set once in the factory and only takes a value when a
                // BindingContext with a Text property is assigned.
                titleLabel.SetBinding(MycoLabel.TextProperty, "Text");
                titleLabel.SetValue(MycoLabel.TextColorProperty, Helpers.ColorHelper.GaltadexOrange);
                titleLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                return titleLabel;
            });
        }

        private static DataTemplate CreateColumnTemplate()
        {
            return new DataTemplate(() =>
            {
                var container = new MycoContainer();
                container.SetValue(View.MarginProperty, new Thickness(5, 0, 5, 0));
                // The OnPlatform cast resolves to the Android or iOS value for the running
                // platform: transparent on Android, white on iOS.
                container.SetValue(VisualElement.BackgroundColorProperty, (Color)new OnPlatform<Color>
                {
                    Android = Color.Transparent,
                    iOS = Color.White
                });

                var columnLabel = new MycoLabel();
                // A fixed 25-unit height keeps every column row the same size regardless of text.
                columnLabel.SetValue(MycoView.HeightRequestProperty, 25d);
                columnLabel.SetValue(MycoLabel.FontSizeProperty, 14);
                columnLabel.SetBinding(MycoLabel.TextProperty, "Column");
                columnLabel.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#AAAAAA"));
                columnLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);

                container.SetValue(MycoContainer.ContentProperty, columnLabel);
                // Wrapping the container in a ViewCell lets this template be used where cells are
                // required, such as list rows.
                return new ViewCell { View = container };
            });
        }

        private static DataTemplate CreateReadingTemplate()
        {
            return new DataTemplate(() =>
            {
                var container = new MycoContainer();
                container.SetValue(View.MarginProperty, new Thickness(5, 0, 5, 0));

                var grid = new MycoGrid();
                // One fixed 20-unit row plus two star columns split the width evenly: a 300-wide
                // grid gives 150 to each column.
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
                // End alignment puts the value against the right edge of its half, opposite the
                // header in column 0.
                valueLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.End);
                valueLabel.SetBinding(MycoLabel.TextProperty, "Value");
                valueLabel.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#333333"));
                valueLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                grid.Children.Add(valueLabel);

                container.SetValue(MycoContainer.ContentProperty, grid);
                return new ViewCell { View = container };
            });
        }
    }
}
