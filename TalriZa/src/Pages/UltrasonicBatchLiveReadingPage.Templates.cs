/*
 * Builds, in code, the visual pieces of a page that shows live ultrasonic batch readings. There
 * are three factories: a bold orange title label bound to "Text", a list cell with a grey caption
 * bound to "Column", and a list cell that shows a "Header" and "Value" pair side by side. Each
 * factory returns object, which matches the Func<object> shape that a Xamarin.Forms DataTemplate
 * accepts. Every binding resolves against the binding context of the item being shown.
 */
using Galtadex.Mobile;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    public partial class UltrasonicBatchLiveReadingPage : FreshBasePage
    {
        public UltrasonicBatchLiveReadingPage()
        {
            // Loads the XAML half of this partial class, so it must run before any named element
            // from the markup is used.
            InitializeComponent();
        }

        /// <summary>
        /// Returns a bare label rather than a ViewCell, so the caller decides where it sits.
        /// </summary>
        private static object CreateReadingTitleLabel()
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

        private static object CreateColumnCell()
        {
            var container = new MycoContainer();
            container.Margin = new Thickness(5, 0, 5, 0);
            // Android gets a transparent background and iOS gets white; the OnPlatform value
            // resolves to the current platform when it is assigned.
            var background = new OnPlatform<Color>
            {
                Android = Color.Transparent,
                iOS = Color.White
            };
            container.BackgroundColor = background;

            var label = new MycoLabel();
            label.SetValue(MycoLabel.FontSizeProperty, 14);
            // The fixed 25-unit height keeps every column row the same height, whatever the text.
            label.SetValue(MycoView.HeightRequestProperty, 25d);
            label.SetBinding(MycoLabel.TextProperty, new Binding("Column"));
            label.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#AAAAAA"));
            label.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);

            container.SetValue(MycoContainer.ContentProperty, label);
            return new ViewCell { View = container };
        }

        /// <summary>
        /// The two star columns split the width evenly. For example, a 300-wide cell minus 5+5
        /// margin leaves 290, so each column gets 145.
        /// </summary>
        private static object CreateHeaderValueCell()
        {
            var container = new MycoContainer();
            container.Margin = new Thickness(5, 0, 5, 0);

            var grid = new MycoGrid();
            // There is a single fixed 20-unit row, so long header or value text cannot grow the
            // cell.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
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
            // Right-aligning the value pushes it to the far edge while the header stays on the
            // left.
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
