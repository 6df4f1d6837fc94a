/*
 * Builds the ultrasonic batch readings page in code, with all content bound to the page's binding
 * context. A header pages through columns with previous and next buttons. Below it sit a
 * statistics grid, a separator, and a shared bottom row where a grid sheet or a linear list
 * appears, chosen by the IsGridBatch and IsLightBatch bindings. IsLightUI picks the light or dark
 * UITheme.
 */
using TalriZa.Converters;
using TalriZa.Portable.Extensions;
using Galtadex.Mobile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UltrasonicBatchReadingsPage : FreshBasePage
    {
        /// <summary>
        /// True assigns LightUI to UITheme and false assigns DarkUI. The default is false, so
        /// DarkUI is applied only after a change.
        /// </summary>
        public static readonly BindableProperty IsLightUIProperty = BindableProperty.Create("IsLightUI", typeof(bool), typeof(UltrasonicBatchReadingsPage), false,
            propertyChanged: (bindable, oldValue, newValue) => ((UltrasonicBatchReadingsPage)bindable).UITheme = (((bool)newValue) == true)?BatchReadingsUIElement.LightUI:BatchReadingsUIElement.DarkUI);

        /// <summary>
        /// True to use the Light UI.
        /// </summary>
        public bool IsLightUI
        {
            get { return (bool)GetValue(IsLightUIProperty); }
            set { SetValue(IsLightUIProperty, value); }
        }

        private MycoSafeListView ReadingsList;
        
		public UltrasonicBatchReadingsPage()
        {
		   InitializeComponent();
           
           this.Title = Translate.Readings;
           this.Icon = "readings.png";

           // This replaces the dictionary that InitializeComponent built, so the sheet's direction
           // binding keeps the earlier converter instance.
           this.Resources = new ResourceDictionary
           {
               { "cnvDirection", new DirectionConverter() }
           };

        }

        private void InitializeComponent()
        {
            this.Resources = new ResourceDictionary
            {
                { "cnvDirection", new DirectionConverter() }
            };

            this.Title = Translate.Readings;
            this.Icon = "readings.png";

            var layout = new Grid();
            layout.RowDefinitions.Add(new RowDefinition { Height = 50 });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layout.RowDefinitions.Add(new RowDefinition { Height = 1 });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Column header with previous / next paging buttons
            var header = new MycoContainer();
            Grid.SetRow(header, 0);
            Grid.SetColumn(header, 0);

            var headerGrid = new MycoGrid();
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });

            var previousButton = new MycoImageButton();
            previousButton.SetValue(MycoGrid.ColumnProperty, 0);
            previousButton.SetValue(MycoGrid.RowProperty, 0);
            previousButton.SetBinding(MycoImageButton.CommandProperty, "PreviousColumnCommand");
            previousButton.SetValue(MycoView.HeightRequestProperty, 50d);
            previousButton.SetBinding(MycoView.IsVisibleProperty, "HasMultipleColumns");
            previousButton.SetValue(MycoImage.SourceProperty, ImageSource.FromFile("goleft.png"));
            headerGrid.Children.Add(previousButton);

            var columnPager = new MycoPagingView();
            columnPager.SetValue(MycoGrid.ColumnProperty, 1);
            columnPager.SetValue(MycoGrid.RowProperty, 0);
            columnPager.SetValue(MycoPagingView.AllowSwipeProperty, false);
            columnPager.SetBinding(MycoPagingView.ItemsSourceProperty, "Columns");
            columnPager.SetBinding(MycoPagingView.SelectedIndexProperty, "VisibleColumnIndex");
            columnPager.SetValue(MycoView.WidthRequestProperty, 300d);
            columnPager.SetValue(MycoPagingView.ItemTemplateProperty, new DataTemplate(LoadColumnTemplate));
            headerGrid.Children.Add(columnPager);

            var nextButton = new MycoImageButton();
            nextButton.SetValue(MycoGrid.ColumnProperty, 2);
            nextButton.SetValue(MycoGrid.RowProperty, 0);
            nextButton.SetBinding(MycoImageButton.CommandProperty, "NextColumnCommand");
            nextButton.SetValue(MycoView.HeightRequestProperty, 50d);
            nextButton.SetBinding(MycoView.IsVisibleProperty, "HasMultipleColumns");
            nextButton.SetValue(MycoImage.SourceProperty, ImageSource.FromFile("goright.png"));
            headerGrid.Children.Add(nextButton);

            header.SetValue(MycoContainer.ContentProperty, headerGrid);
            layout.Children.Add(header);

            // Statistics summary
            StatisticsGrid = new StringPairGrid();
            Grid.SetRow(StatisticsGrid, 1);
            Grid.SetColumn(StatisticsGrid, 0);
            StatisticsGrid.SetBinding(StringPairGrid.ItemsSourceProperty, "Statistics");
            string statisticsFont = null;
            if (Device.RuntimePlatform == Device.Android)
                statisticsFont = "sans-serif-condensed";
            else if (Device.RuntimePlatform == Device.iOS)
                statisticsFont = "Arial";
            StatisticsGrid.SetValue(StringPairGrid.FontFamilyProperty, statisticsFont);
            StatisticsGrid.SetValue(StringPairGrid.ItemTemplateProperty, new DataTemplate(LoadStatisticTemplate));
            layout.Children.Add(StatisticsGrid);

            var separator = new BoxView
            {
                BackgroundColor = new Color(0.8, 0.8, 0.8, 1),
                HeightRequest = 1
            };
            Grid.SetRow(separator, 2);
            Grid.SetColumn(separator, 0);
            layout.Children.Add(separator);

            // Grid batch readings
            var sheetContainer = new MycoContainer();
            Grid.SetRow(sheetContainer, 3);
            Grid.SetColumn(sheetContainer, 0);
            sheetContainer.SetBinding(VisualElement.IsVisibleProperty, "IsGridBatch");
            sheetContainer.SetValue(MycoContainer.LayoutMeasureProperty, false);

            var sheet = new MycoSheet();
            sheet.SetValue(MycoSheet.CellHeightProperty, 60);
            sheet.SetValue(MycoSheet.CellWidthProperty, 60);
            sheet.SetBinding(MycoSheet.ColumnsProperty, "GridColumns");
            sheet.SetBinding(MycoSheet.ColumnsSourceProperty, "FixedColumns");
            sheet.SetBinding(MycoSheet.DirectionProperty, new Binding("GridDirection", converter: (IValueConverter)this.Resources["cnvDirection"]));
            sheet.SetBinding(MycoSheet.ItemsSourceProperty, "GridReadings");
            sheet.SetBinding(MycoSheet.RowsProperty, "GridRows");
            sheet.SetBinding(MycoSheet.RowsSourceProperty, "FixedRows");
            sheet.SetBinding(MycoSheet.SelectedIndexProperty, "SelectedIndex");
            sheet.SetValue(MycoSheet.ItemTemplateProperty, new DataTemplate(LoadCellTemplate));
            sheet.SetValue(MycoSheet.FixedTemplateProperty, new DataTemplate(LoadFixedCellTemplate));

            sheetContainer.SetValue(MycoContainer.ContentProperty, sheet);
            layout.Children.Add(sheetContainer);

            // Linear batch readings
            ReadingsList = new MycoSafeListView();
            Grid.SetRow(ReadingsList, 3);
            Grid.SetColumn(ReadingsList, 0);
            ReadingsList.SetBinding(VisualElement.IsVisibleProperty, "IsLinearBatch");
            ReadingsList.SetBinding(ListView.ItemsSourceProperty, "Readings");
            ReadingsList.SetValue(ListView.RowHeightProperty, 40);
            ReadingsList.SetValue(MycoSafeListView.ScrollToNewProperty, true);
            ReadingsList.SetValue(ListView.SeparatorVisibilityProperty, SeparatorVisibility.None);
            ReadingsList.SetValue(ListView.ItemTemplateProperty, new DataTemplate(LoadReadingTemplate));
            layout.Children.Add(ReadingsList);

            this.Content = layout;
        }

        public StringPairGrid StatisticsGrid { get; private set; }

        /// <summary>
        /// Returns the linear readings list that InitializeComponent creates.
        /// </summary>
        public MycoSafeListView LookupList { get { return ReadingsList; } }           


    }
}
