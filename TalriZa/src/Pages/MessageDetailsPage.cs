/*
 * Builds a message list page in code: after the XAML is loaded, each row of its ListView is laid
 * out with a data template instead of in markup. Each row shows a selectable image, a bold time
 * line and a wrapping text line, with a thin gray line beneath. Item values (IsCheckable,
 * Selected, Time, Text) bind to the row's own item. The tap and long-press commands bind through
 * the ListView to its BindingContext, and the row item is passed as the command parameter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MessageDetailsPage : ModalCancelSavePage
	{
		public MessageDetailsPage()
		{
            // This must run first: it loads the XAML and sets the named ListView used below, so
            // assigning the template earlier would touch an unset field.
            InitializeComponent();

            // The factory runs once for each cell the list creates. Every cell gets its own grid
            // and controls, and its BindingContext becomes the row item.
            ListView.ItemTemplate = new Xamarin.Forms.DataTemplate(() =>
            {
                var grid = new Galtadex.Mobile.MycoGrid() { ColumnSpacing = 0, RowSpacing = 0 };

                // The two Auto rows size to the time and text labels. The third row is a fixed
                // 0.5-unit strip that holds the separator line.
                grid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                grid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
                grid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("0.5") });

                // Column 0 is a fixed 55 units, enough for the 45-wide image plus its 5-unit side
                // margins (45 + 5 + 5 = 55). Column 1 takes the remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("55") });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });


                var messageTypeImage = new Galtadex.Mobile.MycoCheckImage() { Margin = new Thickness(5, 10, 5, 10), HeightRequest = 45 };
                messageTypeImage.SetValue(Galtadex.Mobile.MycoGrid.ColumnProperty, 0);
                messageTypeImage.SetValue(Galtadex.Mobile.MycoGrid.RowProperty, 0);
                // The image spans both content rows, so it stays centered beside the time and text
                // together.
                messageTypeImage.SetValue(Galtadex.Mobile.MycoGrid.RowSpanProperty, 2);
                messageTypeImage.SetBinding(Galtadex.Mobile.MycoCheckImage.IsCheckableProperty, new Binding("IsCheckable", BindingMode.OneWay));
                messageTypeImage.SetBinding(Galtadex.Mobile.MycoCheckImage.IsSelectedProperty, new Binding("Selected", BindingMode.OneWay));

                // The cell's own context is the row item, so the page command is found through the
                // ListView as BindingContext.SingleItemSelectCommand. nameof gives the
                // "BindingContext" part of that path.
                messageTypeImage.SetBinding(Galtadex.Mobile.MycoCheckImage.LongPressCommandProperty, new Binding($"{nameof(ListView.BindingContext)}.SingleItemSelectCommand", BindingMode.OneWay, source: ListView));
                messageTypeImage.SetBinding(Galtadex.Mobile.MycoCheckImage.LongPressCommandParameterProperty, new Binding(".", BindingMode.OneWay)); //pass the current element

                messageTypeImage.SetValue(Galtadex.Mobile.MycoCheckImage.SourceProperty, new ImageSourceConverter().ConvertFromInvariantString("message.png"));
                messageTypeImage.VerticalOptions = LayoutOptions.Center;
                messageTypeImage.WidthRequest = 45;

                grid.Children.Add(messageTypeImage);


                // It covers the same two rows as the labels but is added before them, so the
                // labels are drawn on top of it.
                var cellTap = new Galtadex.Mobile.MycoLabelButton { BackgroundColorToggle = false };
                cellTap.SetValue(Galtadex.Mobile.MycoGrid.ColumnProperty, 1);
                cellTap.SetValue(Galtadex.Mobile.MycoGrid.RowProperty, 0);
                cellTap.SetValue(Galtadex.Mobile.MycoGrid.RowSpanProperty, 2);
                // A tap runs MessageItemSelectedCommand with the row item. A long press runs the
                // same single-select command as the image.
                cellTap.SetBinding(Galtadex.Mobile.MycoLabelButton.CommandProperty, new Binding($"{nameof(ListView.BindingContext)}.MessageItemSelectedCommand", BindingMode.OneWay, source: ListView));
                cellTap.SetBinding(Galtadex.Mobile.MycoLabelButton.CommandParameterProperty, new Binding(".", BindingMode.OneWay));
                cellTap.SetBinding(Galtadex.Mobile.MycoLabelButton.LongPressCommandProperty, new Binding($"{nameof(ListView.BindingContext)}.SingleItemSelectCommand", BindingMode.OneWay, source: ListView));
                cellTap.SetBinding(Galtadex.Mobile.MycoLabelButton.LongPressCommandParameterProperty, new Binding(".", BindingMode.OneWay));
                grid.Children.Add(cellTap);

                
                var time = new Galtadex.Mobile.MycoLabel { Margin = new Thickness(0, 5, 0, 0), FontAttributes = FontAttributes.Bold, FontSize = 14 };
                time.SetValue(Galtadex.Mobile.MycoGrid.ColumnProperty, 1);
                time.SetValue(Galtadex.Mobile.MycoGrid.RowProperty, 0);
                time.SetBinding(Galtadex.Mobile.MycoLabel.TextProperty, new Binding("Time", BindingMode.OneWay));
                grid.Children.Add(time);


                var com = new Galtadex.Mobile.MycoLabel { Margin = new Thickness(0, 0, 0, 10), FontSize = 12 };
                com.SetValue(Galtadex.Mobile.MycoGrid.ColumnProperty, 1);
                com.SetValue(Galtadex.Mobile.MycoGrid.RowProperty, 1);
                com.SetBinding(Galtadex.Mobile.MycoLabel.TextProperty, new Binding("Text", BindingMode.OneWay));
                com.SetValue(Galtadex.Mobile.MycoLabel.WordWrapProperty, true);
                grid.Children.Add(com);

                // The Color arguments are red, green, blue and alpha, each from 0 to 1, which
                // gives an opaque light gray.
                var gridLine = new Galtadex.Mobile.MycoView { BackgroundColor = new Xamarin.Forms.Color(0.8, 0.8, 0.8, 1) };
                gridLine.SetValue(Galtadex.Mobile.MycoGrid.ColumnProperty, 0);
                // The line spans both columns in the 0.5-high third row, so it runs under the
                // image and the text.
                gridLine.SetValue(Galtadex.Mobile.MycoGrid.ColumnSpanProperty, 2);
                gridLine.SetValue(Galtadex.Mobile.MycoGrid.RowProperty, 2);
                grid.Children.Add(gridLine);

                var container = new Galtadex.Mobile.MycoContainer() { Content = grid };

                var cell = new ViewCell { View = container };
                return cell;
            });
        }
    }
}
