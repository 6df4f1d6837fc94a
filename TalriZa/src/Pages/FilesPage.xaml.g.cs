namespace TalriZa.Pages {
    using Xamarin.Forms;
    
    
    public partial class FilesPage : Galtadex.Mobile.FreshBasePage {
        
        private ViewCell CreateFileItemCell() {
            object listView = this.FindByName<object>("ListView");

            var grid = new Galtadex.Mobile.MycoGrid();
            grid.SetValue(Galtadex.Mobile.MycoGrid.ColumnSpacingProperty, 0d);
            grid.SetValue(Galtadex.Mobile.MycoGrid.RowSpacingProperty, 0d);
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var checkImage = new Galtadex.Mobile.MycoCheckImage();
            checkImage.SetValue(Galtadex.Mobile.MycoView.MarginProperty, new Thickness(5d, 10d, 5d, 10d));
            checkImage.SetValue(Galtadex.Mobile.MycoGrid.ColumnProperty, 0);
            checkImage.SetValue(Galtadex.Mobile.MycoGrid.RowProperty, 0);
            checkImage.SetValue(Galtadex.Mobile.MycoView.HeightRequestProperty, 45d);
            checkImage.SetBinding(Galtadex.Mobile.MycoCheckImage.IsCheckableProperty, new Binding("IsCheckable"));
            checkImage.SetBinding(Galtadex.Mobile.MycoCheckImage.IsSelectedProperty, new Binding("Selected"));
            checkImage.SetBinding(Galtadex.Mobile.MycoCheckImage.LongPressCommandProperty, new Binding("BindingContext.SingleItemSelectCommand", source: listView));
            checkImage.SetBinding(Galtadex.Mobile.MycoCheckImage.LongPressCommandParameterProperty, new Binding("."));
            checkImage.SetBinding(Galtadex.Mobile.MycoCheckImage.SourceProperty, new Binding("Icon"));
            checkImage.SetValue(Galtadex.Mobile.MycoView.VerticalOptionsProperty, LayoutOptions.Center);
            checkImage.SetValue(Galtadex.Mobile.MycoView.WidthRequestProperty, 45d);
            grid.Children.Add(checkImage);

            var itemButton = new Galtadex.Mobile.MycoLabelButton();
            itemButton.SetValue(Galtadex.Mobile.MycoGrid.ColumnProperty, 1);
            itemButton.SetValue(Galtadex.Mobile.MycoGrid.RowProperty, 0);
            itemButton.SetValue(Galtadex.Mobile.MycoLabelButton.BackgroundColorToggleProperty, false);
            itemButton.SetBinding(Galtadex.Mobile.MycoLabelButton.CommandProperty, new Binding("BindingContext.FileItemSelectedCommand", source: listView));
            itemButton.SetBinding(Galtadex.Mobile.MycoLabelButton.CommandParameterProperty, new Binding("."));
            itemButton.SetBinding(Galtadex.Mobile.MycoLabelButton.LongPressCommandProperty, new Binding("BindingContext.SingleItemSelectCommand", source: listView));
            itemButton.SetBinding(Galtadex.Mobile.MycoLabelButton.LongPressCommandParameterProperty, new Binding("."));
            grid.Children.Add(itemButton);

            var textLabel = new Galtadex.Mobile.MycoLabel();
            textLabel.SetValue(Galtadex.Mobile.MycoGrid.ColumnProperty, 1);
            textLabel.SetValue(Galtadex.Mobile.MycoGrid.RowProperty, 0);
            textLabel.SetValue(Galtadex.Mobile.MycoLabel.FontAttributesProperty, FontAttributes.Bold);
            textLabel.SetValue(Galtadex.Mobile.MycoLabel.FontSizeProperty, 16d);
            textLabel.SetBinding(Galtadex.Mobile.MycoLabel.TextProperty, new Binding("Text"));
            textLabel.SetValue(Galtadex.Mobile.MycoLabel.TextColorProperty, new Color(0.2, 0.2, 0.2, 1d));
            textLabel.SetValue(Galtadex.Mobile.MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
            grid.Children.Add(textLabel);

            var separator = new Galtadex.Mobile.MycoView();
            separator.SetValue(Galtadex.Mobile.MycoGrid.ColumnProperty, 0);
            separator.SetValue(Galtadex.Mobile.MycoGrid.ColumnSpanProperty, 2);
            separator.SetValue(Galtadex.Mobile.MycoGrid.RowProperty, 1);
            separator.SetValue(Galtadex.Mobile.MycoView.BackgroundColorProperty, new Color(0.8, 0.8, 0.8, 1d));
            grid.Children.Add(separator);

            var container = new Galtadex.Mobile.MycoContainer();
            container.SetValue(Galtadex.Mobile.MycoContainer.ContentProperty, grid);

            var itemCell = new ViewCell();
            itemCell.View = container;
            return itemCell;
        }
    }
}
