/*
 * Builds this page's views in code: the runtime initializer hands everything to BuildLayout, and
 * three nested template classes each create a new view tree on every call to LoadDataTemplate. The
 * group header template returns a bold, centered label bound to Text. The column template and the
 * header/value template wrap their labels in a container with side margins, inside a ViewCell.
 * Bindings name properties by string, so each bound item must expose Text, Column, or Header and
 * Value.
 */
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    public partial class ConductivityBatchLiveReadingPage : FreshBasePage
    {
        private void __InitComponentRuntime() 
        {
            // There is no markup for this page, so it is built from the templates below.
            BuildLayout();
        }

        /// <summary>
        /// Unlike the other two templates, this one returns the label itself rather than a
        /// ViewCell.
        /// </summary>
        private sealed class GroupHeaderTemplate
        {
            internal object[] parentValues;
            internal ConductivityBatchLiveReadingPage root;

            internal object LoadDataTemplate()
            {
                var label = new MycoLabel();
                label.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Fill);
                label.SetValue(MycoLabel.FontAttributesProperty, FontAttributes.Bold);
                label.SetValue(MycoLabel.FontSizeProperty, 15);
                label.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
                // The path is looked up on the item's binding context once the view is bound, so
                // the label shows nothing until a context with Text is set.
                label.SetBinding(MycoLabel.TextProperty, new Binding("Text"));
                label.SetValue(MycoLabel.TextColorProperty, Helpers.ColorHelper.GaltadexOrange);
                label.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                return label;
            }
        }

        private sealed class ColumnCellTemplate
        {
            internal object[] parentValues;
            internal ConductivityBatchLiveReadingPage root;

            internal object LoadDataTemplate()
            {
                // The implicit cast below picks the value for the running platform: transparent on
                // Android, white on iOS.
                var background = new OnPlatform<Color>();
                background.Android = Color.Transparent;
                background.iOS = Color.White;

                var container = new MycoContainer();
                container.SetValue(View.MarginProperty, new Thickness(5, 0, 5, 0));
                container.SetValue(VisualElement.BackgroundColorProperty, (Color)background);

                var label = new MycoLabel();
                // A fixed 25-unit height keeps each column row compact; HeightRequest is a double
                // property, hence the 25d literal.
                label.SetValue(MycoView.HeightRequestProperty, 25d);
                label.SetValue(MycoLabel.FontSizeProperty, 14);
                label.SetBinding(MycoLabel.TextProperty, new Binding("Column"));
                label.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#AAAAAA"));
                label.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);

                // The label becomes the container's content, so the 5-unit left and right margins
                // set above inset the text from the cell edges.
                container.SetValue(MycoContainer.ContentProperty, label);

                // Wrapping the container in a ViewCell lets the result serve as a cell rather than
                // a bare view.
                var cell = new ViewCell();
                cell.View = container;
                return cell;
            }
        }

        private sealed class HeaderValueCellTemplate
        {
            internal object[] parentValues;
            internal ConductivityBatchLiveReadingPage root;

            internal object LoadDataTemplate()
            {
                var container = new MycoContainer();
                container.SetValue(View.MarginProperty, new Thickness(5, 0, 5, 0));

                var grid = new MycoGrid();
                // One 20-unit row, then two star columns of equal weight that split the width in
                // half: a 310-wide cell minus the 5-unit margins leaves 300, giving 150 for each
                // column.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var headerLabel = new MycoLabel();
                headerLabel.SetValue(MycoGrid.RowProperty, 0);
                headerLabel.SetValue(MycoGrid.ColumnProperty, 0);
                headerLabel.SetValue(MycoLabel.FontAttributesProperty, FontAttributes.Bold);
                headerLabel.SetValue(MycoLabel.FontSizeProperty, 14);
                headerLabel.SetBinding(MycoLabel.TextProperty, new Binding("Header"));
                headerLabel.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#333333"));
                headerLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                grid.Children.Add(headerLabel);

                var valueLabel = new MycoLabel();
                valueLabel.SetValue(MycoGrid.RowProperty, 0);
                valueLabel.SetValue(MycoGrid.ColumnProperty, 1);
                valueLabel.SetValue(MycoLabel.FontSizeProperty, 14);
                // End alignment pushes each value to the right edge of its column, while the
                // header stays at the left of column 0.
                valueLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.End);
                valueLabel.SetBinding(MycoLabel.TextProperty, new Binding("Value"));
                valueLabel.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#333333"));
                valueLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                grid.Children.Add(valueLabel);

                container.SetValue(MycoContainer.ContentProperty, grid);

                var cell = new ViewCell();
                cell.View = container;
                return cell;
            }
        }
    }
}
