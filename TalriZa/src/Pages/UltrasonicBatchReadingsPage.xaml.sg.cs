/*
 * Builds, in code, the row layout that the readings list shows for each reading. Each call to
 * LoadDataTemplate creates a fresh ViewCell whose grid holds the reading's number, a paged area
 * for date or GPS details, a status icon, the coloured value and an info button. Values bind to
 * the row's item, while the paging index and the info command bind through the list's own
 * BindingContext. FindReference resolves that list by name from the parent objects and must
 * succeed before any row can be built, since it throws otherwise.
 */
namespace TalriZa.Pages {
    using System;
    using Galtadex.Mobile;
    using TalriZa.PageModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public partial class UltrasonicBatchReadingsPage : global::Galtadex.Mobile.FreshBasePage {

        private sealed partial class ReadingCellTemplate {

            /// <summary>
            /// Returns a new ViewCell on every call, so no two rows share controls. Controls are
            /// created, configured and added to their parent grid one by one, and the finished grid
            /// becomes the cell's view at the end.
            /// </summary>
            internal object LoadDataTemplate() {
                ViewCell readingCell = new ViewCell();
                MycoContainer root = new MycoContainer();
                MycoGrid listGrid = new MycoGrid();
                // Keeps 5 units of space on the left and right only, so the number and the info
                // button do not touch the row edges.
                listGrid.SetValue(MycoGrid.PaddingProperty, new Thickness(5, 0, 5, 0));
                listGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                // Seven columns set the positions used below: 0 number (50), 1 splitter (1), 2
                // paged details (star), 3 splitter (1), 4 status icon (8), 5 value (60), 6 info
                // button (40). Only the star column stretches, so all the other widths stay fixed
                // on every screen size.
                listGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                listGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
                listGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                listGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
                listGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
                listGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                listGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

                // The lookup runs once per cell before any binding that needs it, and throws if no
                // parent name scope knows ReadingsList. The same object then serves as the binding
                // source for both the paging index and the info button.
                object readingsList = FindReference("ReadingsList");

                MycoLabel numberLabel = new MycoLabel();
                numberLabel.SetValue(MycoGrid.ColumnProperty, 0);
                numberLabel.SetValue(MycoGrid.RowProperty, 0);
                numberLabel.SetValue(MycoLabel.FontAttributesProperty, FontAttributes.Bold);
                numberLabel.SetValue(MycoLabel.FontSizeProperty, 16);
                numberLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.End);
                numberLabel.SetBinding(MycoLabel.TextProperty, new Binding("Number"));
                numberLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                listGrid.Children.Add(numberLabel);

                // A 1-unit column with a light grey background draws a thin vertical line between
                // the number and the details.
                MycoView headerVerticalSplitter = new MycoView();
                headerVerticalSplitter.SetValue(MycoGrid.ColumnProperty, 1);
                headerVerticalSplitter.SetValue(MycoGrid.RowProperty, 0);
                headerVerticalSplitter.SetValue(MycoView.BackgroundColorProperty, Color.FromHex("#CCCCCC"));
                listGrid.Children.Add(headerVerticalSplitter);

                // Its height matches the 40-unit row. Because its SelectedIndex binds to the
                // list's BindingContext rather than to the row item, one value on the page model
                // switches every row at the same time.
                MycoPagingLayout layoutReadings = new MycoPagingLayout();
                layoutReadings.SetValue(MycoGrid.ColumnProperty, 2);
                layoutReadings.SetValue(MycoGrid.RowProperty, 0);
                layoutReadings.SetValue(MycoView.HeightRequestProperty, 40d);
                layoutReadings.SetBinding(MycoPagingLayout.SelectedIndexProperty, new Binding("BindingContext.SelectedReadingInfo", source: readingsList));

                MycoLabel dateLabel = new MycoLabel();
                dateLabel.SetValue(MycoLabel.FontSizeProperty, 12);
                dateLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
                dateLabel.SetBinding(MycoLabel.TextProperty, new Binding("Date"));
                dateLabel.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#333333"));
                dateLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                // Children go in as the date label first and the GPS grid second. Any change to
                // this order changes which content each SelectedIndex value refers to.
                layoutReadings.Children.Add(dateLabel);

                // Two equal rows with no spacing place longitude in the top half and latitude in
                // the bottom half. Their opposite vertical alignments (End and Start) pull the two
                // lines toward the middle of the row.
                MycoGrid gpsGrid = new MycoGrid();
                gpsGrid.SetValue(MycoGrid.ColumnSpacingProperty, 0d);
                gpsGrid.SetValue(MycoGrid.RowSpacingProperty, 0d);
                gpsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                gpsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                gpsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                MycoLabel longitudeLabel = new MycoLabel();
                longitudeLabel.SetValue(MycoGrid.ColumnProperty, 0);
                longitudeLabel.SetValue(MycoGrid.RowProperty, 0);
                longitudeLabel.SetValue(MycoLabel.FontSizeProperty, 12);
                longitudeLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
                longitudeLabel.SetBinding(MycoLabel.TextProperty, new Binding("Longitude"));
                longitudeLabel.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#333333"));
                longitudeLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.End);
                gpsGrid.Children.Add(longitudeLabel);

                MycoLabel latitudeLabel = new MycoLabel();
                latitudeLabel.SetValue(MycoGrid.ColumnProperty, 0);
                latitudeLabel.SetValue(MycoGrid.RowProperty, 1);
                latitudeLabel.SetValue(MycoLabel.FontSizeProperty, 12);
                latitudeLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
                latitudeLabel.SetBinding(MycoLabel.TextProperty, new Binding("Latitude"));
                latitudeLabel.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#333333"));
                latitudeLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Start);
                gpsGrid.Children.Add(latitudeLabel);

                // Spans both rows, so it lies over the longitude and latitude labels. It is added
                // after them, so it draws above them when it has text.
                MycoLabel gpsErrorLabel = new MycoLabel();
                gpsErrorLabel.SetValue(MycoGrid.ColumnProperty, 0);
                gpsErrorLabel.SetValue(MycoGrid.RowProperty, 0);
                gpsErrorLabel.SetValue(MycoGrid.RowSpanProperty, 2);
                gpsErrorLabel.SetValue(MycoLabel.FontSizeProperty, 12);
                gpsErrorLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
                gpsErrorLabel.SetBinding(MycoLabel.TextProperty, new Binding("GPSError"));
                gpsErrorLabel.SetValue(MycoLabel.TextColorProperty, Color.FromHex("#333333"));
                gpsErrorLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                gpsGrid.Children.Add(gpsErrorLabel);

                layoutReadings.Children.Add(gpsGrid);
                listGrid.Children.Add(layoutReadings);

                MycoView headerVerticalSplitter2 = new MycoView();
                headerVerticalSplitter2.SetValue(MycoGrid.ColumnProperty, 3);
                headerVerticalSplitter2.SetValue(MycoGrid.RowProperty, 0);
                headerVerticalSplitter2.SetValue(MycoView.BackgroundColorProperty, Color.FromHex("#CCCCCC"));
                listGrid.Children.Add(headerVerticalSplitter2);

                // It sits in the narrow 8-unit column. Its image comes only from the data triggers
                // below, which compare the item's Status with each ReadingStatus value. A status
                // with no matching trigger leaves the source at whatever it already was.
                MycoImage statusImage = new MycoImage();
                statusImage.SetValue(MycoGrid.ColumnProperty, 4);
                statusImage.SetValue(MycoGrid.RowProperty, 0);
                statusImage.Triggers.Add(new DataTrigger(typeof(MycoImage)) {
                    Binding = new Binding("Status"),
                    Value = ReadingStatus.Default,
                    Setters = { new Setter { Property = MycoImage.SourceProperty, Value = new ImageSourceConverter().ConvertFromInvariantString("") } }
                });
                statusImage.Triggers.Add(new DataTrigger(typeof(MycoImage)) {
                    Binding = new Binding("Status"),
                    Value = ReadingStatus.WithinSpecification,
                    Setters = { new Setter { Property = MycoImage.SourceProperty, Value = new ImageSourceConverter().ConvertFromInvariantString("") } }
                });
                // Above and below specification each get their own image, so the icon can tell the
                // direction of the deviation even though the value text uses the same red for
                // both.
                statusImage.Triggers.Add(new DataTrigger(typeof(MycoImage)) {
                    Binding = new Binding("Status"),
                    Value = ReadingStatus.AboveSpecification,
                    Setters = { new Setter { Property = MycoImage.SourceProperty, Value = new ImageSourceConverter().ConvertFromInvariantString("abovelimit.png") } }
                });
                statusImage.Triggers.Add(new DataTrigger(typeof(MycoImage)) {
                    Binding = new Binding("Status"),
                    Value = ReadingStatus.BelowSpecification,
                    Setters = { new Setter { Property = MycoImage.SourceProperty, Value = new ImageSourceConverter().ConvertFromInvariantString("belowlimit.png") } }
                });
                listGrid.Children.Add(statusImage);

                MycoLabel resultLabel = new MycoLabel();
                resultLabel.SetValue(MycoGrid.ColumnProperty, 5);
                resultLabel.SetValue(MycoGrid.RowProperty, 0);
                resultLabel.SetValue(MycoLabel.FontAttributesProperty, FontAttributes.Bold);
                resultLabel.SetValue(MycoLabel.FontSizeProperty, 16);
                resultLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.End);
                // A reading flagged IsDeleted stays in the list with its value struck through.
                resultLabel.SetBinding(MycoLabel.StrikeThroughProperty, new Binding("IsDeleted"));
                resultLabel.SetBinding(MycoLabel.TextProperty, new Binding("Value"));
                resultLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                // Text colour follows Status: black for Default, red for above or below
                // specification, green for within. The triggers are independent equality checks,
                // so their order here does not matter.
                resultLabel.Triggers.Add(new DataTrigger(typeof(MycoLabel)) {
                    Binding = new Binding("Status"),
                    Value = ReadingStatus.Default,
                    Setters = { new Setter { Property = MycoLabel.TextColorProperty, Value = Color.FromHex("#000000") } }
                });
                resultLabel.Triggers.Add(new DataTrigger(typeof(MycoLabel)) {
                    Binding = new Binding("Status"),
                    Value = ReadingStatus.AboveSpecification,
                    Setters = { new Setter { Property = MycoLabel.TextColorProperty, Value = Color.FromHex("#FF0000") } }
                });
                resultLabel.Triggers.Add(new DataTrigger(typeof(MycoLabel)) {
                    Binding = new Binding("Status"),
                    Value = ReadingStatus.BelowSpecification,
                    Setters = { new Setter { Property = MycoLabel.TextColorProperty, Value = Color.FromHex("#FF0000") } }
                });
                resultLabel.Triggers.Add(new DataTrigger(typeof(MycoLabel)) {
                    Binding = new Binding("Status"),
                    Value = ReadingStatus.WithinSpecification,
                    Setters = { new Setter { Property = MycoLabel.TextColorProperty, Value = Color.FromHex("#00AA00") } }
                });
                listGrid.Children.Add(resultLabel);

                MycoImageButton infoButton = new MycoImageButton();
                infoButton.SetValue(MycoGrid.ColumnProperty, 6);
                infoButton.SetValue(MycoGrid.RowProperty, 0);
                // Rebinding the button's BindingContext to the list's context lets the relative
                // ReadingInfoCommand path resolve on the page model and not on the row item.
                infoButton.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: readingsList));
                infoButton.SetBinding(MycoImageButton.CommandProperty, new Binding("ReadingInfoCommand"));
                // Because the button's own context is now the page model, the row item is taken
                // explicitly from the cell's BindingContext. This way the command receives the
                // reading whose button was tapped.
                infoButton.SetBinding(MycoImageButton.CommandParameterProperty, new Binding("BindingContext", source: readingCell));
                // The fixed 32 by 32 size, centred in the 40-unit column, leaves a margin around
                // the image inside the 40-unit row.
                infoButton.SetValue(MycoView.HeightRequestProperty, 32d);
                infoButton.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Center);
                infoButton.SetValue(MycoImage.SourceProperty, new ImageSourceConverter().ConvertFromInvariantString("info_transparent.png"));
                infoButton.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Center);
                infoButton.SetValue(MycoView.WidthRequestProperty, 32d);
                listGrid.Children.Add(infoButton);

                // The grid is wrapped in a MycoContainer, and that container, not the grid,
                // becomes the cell's view.
                root.SetValue(MycoContainer.ContentProperty, listGrid);
                readingCell.View = root;
                return readingCell;
            }

            /// <summary>
            /// Checks parentValues in order and skips entries that are not BindableObjects or that
            /// have no name scope. The first scope that resolves the name wins, so when several
            /// parents define the same name, the order of parentValues decides which object is
            /// used.
            /// </summary>
            private object FindReference(string name) {
                foreach (object parent in parentValues) {
                    BindableObject bindable = parent as BindableObject;
                    if (bindable == null)
                        continue;
                    INameScope scope = NameScope.GetNameScope(bindable);
                    object found = scope?.FindByName(name);
                    if (found != null)
                        return found;
                }
                // This is reached only when no parent scope knows the name. The error stops the
                // row from being built, so no row appears with a missing binding source.
                throw new InvalidOperationException($"Can not find the object referenced by `{name}`");
            }
        }
    }
}
