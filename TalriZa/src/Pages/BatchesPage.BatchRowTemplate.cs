/*
 * Builds the row template for the batches list: each row is a check image in a fixed left column
 * and, to its right, a bold title above up to five header/value label pairs, with a thin separator
 * line underneath. Per-item data (Icon, Selected, IsCheckable, Text, Labels) binds against the
 * cell's own binding context. Commands are instead read from the page-level ListView's
 * BindingContext and receive the row item as their parameter. Each slot in the Labels list drives
 * both the visibility of its two labels and the height of its grid row, so disabled slots take no
 * space.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using Galtadex.Mobile;

using TalriZa.TriggerActions;

namespace TalriZa.Pages
{
    public partial class BatchesPage : FreshBasePage
    {
        /// <summary>
        /// The factory lambda runs once per cell the list creates, so every row gets its own fresh
        /// controls, bindings and converter lookup; nothing is shared between rows except the
        /// converter instance held in application resources.
        /// </summary>
        private DataTemplate LoadDataTemplate() => new DataTemplate(() =>
        {
            // Zero spacing keeps the separator row flush against the content, so rows stack
            // without gaps beyond the 0.5-unit line.
            var grid = new MycoGrid() { RowSpacing = 0, ColumnSpacing = 0 };

            // Row 0 sizes to its tallest child, which is the content grid or the 45-unit check
            // image plus its 20 units of vertical margin, whichever is taller.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Row 1 is the separator line: half a unit tall, filled by separatorView further down.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.5, GridUnitType.Absolute) });

            // 55 units equals the check image's 45-unit width plus its 5-unit left and right
            // margins, so the image fits the column exactly.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            //Checkbox
            var box = new MycoCheckImage
            {
                Margin = new Thickness(5, 10, 5, 10),
                WidthRequest = 45,
                HeightRequest = 45,
                VerticalOptions = LayoutOptions.Center,
                Grid = { Column = 0, Row = 0 }
            };
            // OneWay bindings: the image only reflects IsCheckable and Selected from the item and
            // never writes back to it; selection changes must go through the command instead.
            box.SetBinding(MycoCheckImage.IsCheckableProperty, new Binding("IsCheckable", mode: BindingMode.OneWay));
            box.SetBinding(MycoCheckImage.IsSelectedProperty, new Binding("Selected", mode: BindingMode.OneWay));
            // The source is the page's ListView rather than the cell, because the cell's own
            // BindingContext is the row item. "BindingContext.SingleItemSelectCommand" therefore
            // resolves against the list's view model.
            box.SetBinding(MycoCheckImage.LongPressCommandProperty, new Binding("BindingContext.SingleItemSelectCommand", mode: BindingMode.OneWay, source: ListView));
            // "." binds to the whole row item, so the command receives the item object itself, not
            // one of its properties.
            box.SetBinding(MycoCheckImage.LongPressCommandParameterProperty, new Binding(".", mode: BindingMode.OneWay));
            box.SetBinding(MycoCheckImage.SourceProperty, new Binding("Icon", mode: BindingMode.OneWay));
            grid.Children.Add(box);

            //Item button
            var itemButton = new MycoLabelButton
            {
                Grid = { Column = 1, Row = 0 },
                BackgroundColorToggle = false,
            };
            // Same ListView-sourced pattern as the check image: a tap invokes the list view
            // model's BatchItemSelectedCommand with the row item.
            itemButton.SetBinding(MycoLabelButton.CommandProperty, new Binding("BindingContext.BatchItemSelectedCommand", source: ListView));
            itemButton.SetBinding(MycoLabelButton.CommandParameterProperty, new Binding("."));
            // A long press on the text area triggers the same SingleItemSelectCommand as a long
            // press on the check image, so both regions behave alike.
            itemButton.SetBinding(MycoLabelButton.LongPressCommandProperty, new Binding("BindingContext.SingleItemSelectCommand", source: ListView));
            itemButton.SetBinding(MycoLabelButton.LongPressCommandParameterProperty, new Binding("."));
            // The button is added before the content grid in the same cell, and later Grid
            // children are drawn above earlier ones. The labels therefore render over the button,
            // which acts as the row's background hit area.
            grid.Children.Add(itemButton);

            //Content
            var layout = new MycoGrid
            {
                Padding = new Thickness(5, 10, 5, 10),
                Grid = { Column = 1, Row = 0 },
                VerticalOptions = LayoutOptions.Center
            };

            #region Layout
            // Looked up in Application.Current.Resources each time a cell is built. The key must
            // already be registered there and must hold an IValueConverter, or the lookup or cast
            // throws while the list is creating rows.
            var booleanToGridLengthConverter = (IValueConverter)Application.Current.Resources["booleanToGridLengthConverter"];

            //Title ROW
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });

            //First ROW
            var firstRow = new RowDefinition();
            // The row height follows Labels[0].Enabled through the converter, which turns the flag
            // into a GridLength. This lets a disabled slot collapse its row rather than leave an
            // empty gap; rows 2 to 5 repeat this for Labels[1] to Labels[4].
            firstRow.SetBinding(RowDefinition.HeightProperty, new Binding("Labels[0].Enabled", converter: booleanToGridLengthConverter));
            layout.RowDefinitions.Add(firstRow);

            //Second ROW
            var secondRow = new RowDefinition();
            secondRow.SetBinding(RowDefinition.HeightProperty, new Binding("Labels[1].Enabled", converter: booleanToGridLengthConverter));
            layout.RowDefinitions.Add(secondRow);

            //Third ROW
            var thirdRow = new RowDefinition();
            thirdRow.SetBinding(RowDefinition.HeightProperty, new Binding("Labels[2].Enabled", converter: booleanToGridLengthConverter));
            layout.RowDefinitions.Add(thirdRow);

            //Fourth ROW
            var fourthRow = new RowDefinition();
            fourthRow.SetBinding(RowDefinition.HeightProperty, new Binding("Labels[3].Enabled", converter: booleanToGridLengthConverter));
            layout.RowDefinitions.Add(fourthRow);

            //Fifth ROW
            var fifthRow = new RowDefinition();
            fifthRow.SetBinding(RowDefinition.HeightProperty, new Binding("Labels[4].Enabled", converter: booleanToGridLengthConverter));
            layout.RowDefinitions.Add(fifthRow);

            // Two equal star columns split the content width in half: headers go on the left and
            // values on the right.
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            #endregion

            #region Title
            // The title sits in the fixed 25-unit row 0 and spans both columns, so long titles can
            // use the full content width.
            var lbl = new MycoLabel
            {
                Grid = { Column = 0, Row = 0, ColumnSpan = 2 },
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                TextColor = new Color(.2, .2, .2),
                VerticalTextAlignment = TextAlignment.Center
            };
            // Bound to the item's Text property with the default binding mode.
            lbl.SetBinding(MycoLabel.TextProperty, new Binding("Text"));

            layout.Children.Add(lbl);
            #endregion

            #region Header and value 0
            // Grid row 1 of the content grid shows Labels[0]. In general, content row n+1 holds
            // Labels[n], because row 0 is taken by the title.
            var header0Label = new MycoLabel
            {
                Grid = { Column = 0, Row = 1 },
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Fill,
                TextColor = new Color(.666, .666, .666),
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Visibility is bound to the same Enabled flag that sizes the row, so a disabled slot
            // is both hidden and given whatever height the converter returns for false.
            header0Label.SetBinding(MycoLabel.IsVisibleProperty, new Binding("Labels[0].Enabled"));
            header0Label.SetBinding(MycoLabel.TextProperty, new Binding("Labels[0].Header"));

            layout.Children.Add(header0Label);

            // The value label mirrors its header in the right column; End alignment pushes the
            // text to the right edge of the row.
            var value0Label = new MycoLabel
            {
                Grid = { Column = 1, Row = 1 },
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = new Color(.666, .666, .666),
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center
            };
            value0Label.SetBinding(MycoLabel.IsVisibleProperty, new Binding("Labels[0].Enabled"));
            value0Label.SetBinding(MycoLabel.TextProperty, new Binding("Labels[0].Value"));

            layout.Children.Add(value0Label);
            #endregion

            #region Header and value 1
            // Slot 1 follows exactly the same header/value pattern, placed in content row 2.
            var header1Label = new MycoLabel
            {
                Grid = { Column = 0, Row = 2 },
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Fill,
                TextColor = new Color(.666, .666, .666),
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center
            };
            header1Label.SetBinding(MycoLabel.IsVisibleProperty, new Binding("Labels[1].Enabled"));
            header1Label.SetBinding(MycoLabel.TextProperty, new Binding("Labels[1].Header"));

            layout.Children.Add(header1Label);

            var value1Label = new MycoLabel
            {
                Grid = { Column = 1, Row = 2 },
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = new Color(.666, .666, .666),
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center
            };
            value1Label.SetBinding(MycoLabel.IsVisibleProperty, new Binding("Labels[1].Enabled"));
            value1Label.SetBinding(MycoLabel.TextProperty, new Binding("Labels[1].Value"));

            layout.Children.Add(value1Label);
            #endregion

            #region Header and value 2
            // Slot 2 goes in content row 3; only the row index and the Labels index differ from
            // the previous slots.
            var header2Label = new MycoLabel
            {
                Grid = { Column = 0, Row = 3 },
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Fill,
                TextColor = new Color(.666, .666, .666),
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center
            };
            header2Label.SetBinding(MycoLabel.IsVisibleProperty, new Binding("Labels[2].Enabled"));
            header2Label.SetBinding(MycoLabel.TextProperty, new Binding("Labels[2].Header"));

            layout.Children.Add(header2Label);

            var value2Label = new MycoLabel
            {
                Grid = { Column = 1, Row = 3 },
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = new Color(.666, .666, .666),
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center
            };
            value2Label.SetBinding(MycoLabel.IsVisibleProperty, new Binding("Labels[2].Enabled"));
            value2Label.SetBinding(MycoLabel.TextProperty, new Binding("Labels[2].Value"));

            layout.Children.Add(value2Label);
            #endregion

            #region Header and value 3
            // Slot 3 goes in content row 4.
            var header3Label = new MycoLabel
            {
                Grid = { Column = 0, Row = 4 },
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Fill,
                TextColor = new Color(.666, .666, .666),
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center
            };
            header3Label.SetBinding(MycoLabel.IsVisibleProperty, new Binding("Labels[3].Enabled"));
            header3Label.SetBinding(MycoLabel.TextProperty, new Binding("Labels[3].Header"));

            layout.Children.Add(header3Label);

            var value3Label = new MycoLabel
            {
                Grid = { Column = 1, Row = 4 },
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = new Color(.666, .666, .666),
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center
            };
            value3Label.SetBinding(MycoLabel.IsVisibleProperty, new Binding("Labels[3].Enabled"));
            value3Label.SetBinding(MycoLabel.TextProperty, new Binding("Labels[3].Value"));

            layout.Children.Add(value3Label);
            #endregion

            #region Header and value 4
            // Slot 4 goes in content row 5, the last of the five converter-sized rows defined
            // above.
            var header4Label = new MycoLabel
            {
                Grid = { Column = 0, Row = 5 },
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Fill,
                TextColor = new Color(.666, .666, .666),
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center
            };
            header4Label.SetBinding(MycoLabel.IsVisibleProperty, new Binding("Labels[4].Enabled"));
            header4Label.SetBinding(MycoLabel.TextProperty, new Binding("Labels[4].Header"));

            layout.Children.Add(header4Label);

            var value4Label = new MycoLabel
            {
                Grid = { Column = 1, Row = 5 },
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = new Color(.666, .666, .666),
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center
            };
            value4Label.SetBinding(MycoLabel.IsVisibleProperty, new Binding("Labels[4].Enabled"));
            value4Label.SetBinding(MycoLabel.TextProperty, new Binding("Labels[4].Value"));

            layout.Children.Add(value4Label);
            #endregion

            // The content grid occupies the same cell (column 1, row 0) as itemButton and is added
            // after it, so it is layered on top.
            grid.Children.Add(layout);

            //Separator
            var separatorView = new MycoView
            {
                Grid = { Column = 0, Row = 1, ColumnSpan = 2 },
                BackgroundColor = new Color(.8, .8, .8)
            };

            grid.Children.Add(separatorView);

            // The outer grid is wrapped in a MycoContainer, and the container, not the grid,
            // becomes the ViewCell's View.
            var container = new MycoContainer { Content = grid };
            var cell = new ViewCell { View = container };

            // A separate name scope is attached to each cell and the cell is registered in it as
            // "ItemCell". Any element inside this cell that resolves names through that scope can
            // then reach its owning cell by that name.
            var nameScope = new NameScope();
            NameScope.SetNameScope(cell, nameScope);
            ((INameScope)nameScope).RegisterName("ItemCell", cell);
            // The cell is returned with no BindingContext set; the list assigns the row item
            // later, and at that point every item-relative binding above resolves.
            return cell;
        });
    }
}
