/*
 * Apply builds a live reading page's whole content and toolbar in one call, which the pages make
 * from their InitializeComponent. Its four-row grid stacks the reading panel, the secondary
 * readings, a separator and a last row shared by the statistics list and the collect panel, each
 * shown only while ShowStatistics or ShowCollect is true. The private helpers only build views;
 * the main reading and each secondary cell get their colours from AddStatusColours. No state is
 * kept across pages except the four colour fields.
 */
using Galtadex.Mobile;
using TalriZa.PageModels;
using TalriZa.Portable.Extensions;
using Xamarin.Forms;

namespace TalriZa.Pages
{
    /// <summary>
    /// The layout that the live reading pages share, bound to BatchLiveReadingPageModel: the last
    /// reading with its column, unit and gauge, the secondary readings, and below them either the
    /// statistics of each column or the multi-collect picture with its pages. Each page hands in
    /// its own three templates: one for a collect page's title (Text), one for a statistics group
    /// header (Column) and one for a statistic (Header and Value).
    /// </summary>
    internal static class LiveReadingLayout
    {
        /// <summary>
        /// Orange of the main reading's column label.
        /// </summary>
        private static readonly Color TitleColor = Helpers.ColorHelper.GaltadexOrange;
        /// <summary>
        /// Grey for the unit, gauge and collect column captions.
        /// </summary>
        private static readonly Color CaptionColor = Color.FromHex("#AAAAAA");
        /// <summary>
        /// Default colour of reading values and secondary column names, kept when no status trigger
        /// matches.
        /// </summary>
        private static readonly Color ValueColor = Color.FromHex("#333333");
        /// <summary>
        /// Light grey at full opacity, for the 1-unit line under the secondary readings.
        /// </summary>
        private static readonly Color SeparatorColor = new Color(0.8, 0.8, 0.8, 1);

        /// <summary>
        /// Replaces the page's content and appends two menu items, so a second call would leave
        /// four; the templates are used as given, titleTemplate by the collect pages,
        /// columnTemplate for the statistics group headers and headerValueTemplate for their rows.
        /// </summary>
        public static void Apply(FreshBasePage page, DataTemplate titleTemplate, DataTemplate columnTemplate, DataTemplate headerValueTemplate)
        {
            page.Title = "Live".Translate();
            page.IconImageSource = "live.png";

            // Priorities 1 and 2 put Statistics above DeleteLastReading in the overflow menu; a
            // page's own Primary item, such as ManualLog, sits in the bar instead.
            var statisticsItem = new ToolbarItem { Order = ToolbarItemOrder.Secondary, Priority = 1, Text = "Statistics".Translate() };
            statisticsItem.SetBinding(MenuItem.CommandProperty, new Binding("SelectStatisticsCommand"));
            page.MenuItems.Add(statisticsItem);

            var deleteItem = new ToolbarItem { Order = ToolbarItemOrder.Secondary, Priority = 2, Text = "DeleteLastReading".Translate() };
            deleteItem.SetBinding(MenuItem.CommandProperty, new Binding("DeleteLastReadingCommand"));
            page.MenuItems.Add(deleteItem);

            // Rows: reading and secondary readings size to their content, then a fixed 1-unit
            // separator, then the remainder for statistics or the collect view.
            var layout = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var reading = CreateReadingPanel();
            Grid.SetRow(reading, 0);
            layout.Children.Add(reading);

            // One cell per secondary reading, built by CreateSecondaryReadingCell; the whole
            // repeater hides when HasSecondaryReadings is false.
            var secondary = new RepeaterView { Margin = new Thickness(5, 0, 5, 5), ItemTemplate = new DataTemplate(CreateSecondaryReadingCell) };
            secondary.SetBinding(RepeaterView.ItemsSourceProperty, new Binding("SecondaryReadings"));
            secondary.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasSecondaryReadings"));
            Grid.SetRow(secondary, 1);
            layout.Children.Add(secondary);

            var separator = new BoxView { BackgroundColor = SeparatorColor, HeightRequest = 1 };
            Grid.SetRow(separator, 2);
            layout.Children.Add(separator);

            // Grouped by column: columnTemplate draws each group header and headerValueTemplate
            // each statistic; selection is off so a tap leaves nothing highlighted, and uneven
            // rows let the templates set their own heights.
            var statistics = new MycoSafeListView
            {
                IsGroupingEnabled = true,
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                SeparatorVisibility = SeparatorVisibility.None,
                GroupHeaderTemplate = columnTemplate,
                ItemTemplate = headerValueTemplate
            };
            statistics.SetBinding(ListView.ItemsSourceProperty, new Binding("Statistics"));
            statistics.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowStatistics"));
            Grid.SetRow(statistics, 3);
            layout.Children.Add(statistics);

            var collect = CreateCollectPanel(titleTemplate);
            // Same row as the statistics list; added later, so when both flags are true the
            // collect panel is drawn over it.
            Grid.SetRow(collect, 3);
            layout.Children.Add(collect);

            page.Content = layout;
        }

        /// <summary>
        /// The reading's column (a tap picks the columns to show), the reading itself coloured by
        /// its status against the limits, its unit and the gauge that sent it.
        /// </summary>
        private static View CreateReadingPanel()
        {
            // Rows of 30, 70, 20 and 20 units plus 5 above and below give a panel 150 units tall,
            // whatever the values.
            var panel = new MycoGrid { Padding = new Thickness(10, 5, 10, 5), RowSpacing = 0 };
            panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
            panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

            var column = new MycoLabelButton
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = TitleColor
            };
            column.SetBinding(Label.TextProperty, new Binding("ReadingColumn"));
            // Tapping the column name runs SelectReadingCommand on the page model.
            column.SetBinding(MycoLabelButton.CommandProperty, new Binding("SelectReadingCommand"));
            MycoGrid.SetRow(column, 0);
            panel.Children.Add(column);

            var value = new MycoLabel
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 48,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = ValueColor
            };
            value.SetBinding(Label.TextProperty, new Binding("Reading"));
            // The status triggers override ValueColor only while ReadingStatus matches one of
            // their values.
            AddStatusColours(value, "ReadingStatus");
            MycoGrid.SetRow(value, 1);
            panel.Children.Add(value);

            var unit = new MycoLabel { FontSize = 14, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, TextColor = CaptionColor };
            unit.SetBinding(Label.TextProperty, new Binding("ReadingUnit"));
            MycoGrid.SetRow(unit, 2);
            panel.Children.Add(unit);

            var gauge = new MycoLabel { FontSize = 12, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, TextColor = CaptionColor };
            gauge.SetBinding(Label.TextProperty, new Binding("Gauge"));
            MycoGrid.SetRow(gauge, 3);
            panel.Children.Add(gauge);

            return new MycoContainer { Content = panel };
        }

        /// <summary>
        /// One secondary reading: its column and its value, coloured by its status; an unused slot
        /// (no column) shows nothing.
        /// </summary>
        private static object CreateSecondaryReadingCell()
        {
            // One 20-unit row split into two equal halves, the column name on the left and the
            // value right-aligned.
            var grid = new MycoGrid { ColumnSpacing = 0, RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var column = new MycoLabel { FontAttributes = FontAttributes.Bold, FontSize = 14, TextColor = ValueColor, VerticalTextAlignment = TextAlignment.Center };
            column.SetBinding(Label.TextProperty, new Binding("Column"));
            grid.Children.Add(column, 0, 0);

            var value = new MycoLabel { FontSize = 14, HorizontalTextAlignment = TextAlignment.End, TextColor = ValueColor, VerticalTextAlignment = TextAlignment.Center };
            value.SetBinding(Label.TextProperty, new Binding("Value"));
            AddStatusColours(value, "Status");
            grid.Children.Add(value, 1, 0);

            // DataTrigger compares by equality, so null and the empty string each need their own
            // trigger; either one hides the whole cell.
            foreach (var unused in new object[] { null, "" })
            {
                var hide = new DataTrigger(typeof(MycoGrid)) { Binding = new Binding("Column"), Value = unused };
                hide.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                grid.Triggers.Add(hide);
            }
            return grid;
        }

        /// <summary>
        /// The multi-collect view: the pages of the collect (previous, the page's title, next) and
        /// the collect picture with a marker for each reading place.
        /// </summary>
        private static View CreateCollectPanel(DataTemplate titleTemplate)
        {
            // A 50-unit navigation row between two 50-unit button columns, then the star-sized
            // picture, then an auto-height caption.
            var panel = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            panel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowCollect"));
            panel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            panel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            var previous = new MycoImageButton { HeightRequest = 50, Source = "goleft.png" };
            previous.SetBinding(MycoImageButton.CommandProperty, new Binding("PreviousCollectPageCommand"));
            panel.Children.Add(previous, 0, 0);

            // Swiping is off, so the user moves through the titles with the arrows, whose commands
            // run on the page model, and the shown title follows SelectedCollectPage.
            var pages = new MycoPagingView { AllowSwipe = false, ItemTemplate = titleTemplate, VerticalOptions = LayoutOptions.Center };
            pages.SetBinding(RepeaterView.ItemsSourceProperty, new Binding("CollectPages"));
            pages.SetBinding(MycoPagingView.SelectedIndexProperty, new Binding("SelectedCollectPage"));
            panel.Children.Add(pages, 1, 0);

            var next = new MycoImageButton { HeightRequest = 50, Source = "goright.png" };
            next.SetBinding(MycoImageButton.CommandProperty, new Binding("NextCollectPageCommand"));
            panel.Children.Add(next, 2, 0);

            // For each element of CollectItems the view reads Rectangle, ColorItems, TextItems and
            // Visible by these paths to place and draw its marker.
            var picture = new MycoIndicatorView
            {
                ItemColorBinding = new Binding("ColorItems"),
                ItemRectangleBinding = new Binding("Rectangle"),
                ItemTextBinding = new Binding("TextItems"),
                ItemVisibleBinding = new Binding("Visible")
            };
            picture.SetBinding(MycoIndicatorView.BackgroundSourceProperty, new Binding("CollectImage"));
            picture.SetBinding(MycoIndicatorView.ItemsSourceProperty, new Binding("CollectItems"));
            // Spans all three columns of row 1 (columns 0 to 3, rows 1 to 2, end exclusive).
            panel.Children.Add(picture, 0, 3, 1, 2);

            var columns = new MycoLabel { Margin = new Thickness(5), FontSize = 14, HorizontalTextAlignment = TextAlignment.Center, TextColor = CaptionColor };
            columns.SetBinding(Label.TextProperty, new Binding("CollectColumns"));
            // The CollectColumns caption, also across all three columns, in the auto row below the
            // picture.
            panel.Children.Add(columns, 0, 3, 2, 3);

            return panel;
        }

        /// <summary>
        /// Colours a value by a ReadingStatus: red outside the limits, green inside them.
        /// </summary>
        private static void AddStatusColours(Label label, string statusPath)
        {
            // Above and below specification share red and within is green; any other status sets
            // no colour, so the label keeps its own TextColor.
            foreach (var (status, colour) in new[]
            {
                (ReadingStatus.AboveSpecification, Color.FromHex("#FF0000")),
                (ReadingStatus.BelowSpecification, Color.FromHex("#FF0000")),
                (ReadingStatus.WithinSpecification, Color.FromHex("#00AA00"))
            })
            {
                // The trigger targets the label's runtime type, so it fits whichever Label
                // subclass is passed in, MycoLabel here.
                var trigger = new DataTrigger(label.GetType()) { Binding = new Binding(statusPath), Value = status };
                trigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = colour });
                label.Triggers.Add(trigger);
            }
        }
    }
}
