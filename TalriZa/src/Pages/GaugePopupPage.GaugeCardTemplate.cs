/*
 * Builds one gauge card in code, for use as a data template: a grid with the gauge icon,
 * description and serial number, two action buttons (download batches and live readings) and a
 * disconnect button. Bindings for item data resolve against the card's own BindingContext, which
 * is the gauge item the template is applied to. Command bindings instead use the BindingContext of
 * an element named "GaugeGrid", found in the name scopes of parentValues. They pass the card's
 * item as the command parameter, so one page-level command serves every card. parentValues must be
 * set before LoadDataTemplate runs, because the lookup happens while the tree is built.
 */
using Galtadex.Mobile;
using TalriZa.Portable.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    public partial class GaugePopupPage : FreshBasePopupPage
    {
        private sealed partial class GaugeCardTemplate
        {
            /// <summary>
            /// Outer objects searched in array order by FindInParentScopes; entries that are not
            /// BindableObjects or have no name scope are skipped.
            /// </summary>
            internal object[] parentValues;
            internal GaugePopupPage root;

            /// <summary>
            /// Returns a fresh tree on each call, so every card gets its own controls and its own
            /// name scope.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var gridCell = new MycoGrid();
                // Each card gets a private scope, so the "GridCell" name registered here cannot
                // clash with names in other cards or on the page.
                var nameScope = new NameScope();
                NameScope.SetNameScope(gridCell, nameScope);
                ((INameScope)nameScope).RegisterName("GridCell", gridCell);

                // Looked up before any binding is made, because the command and visibility
                // bindings below take this object as their explicit source.
                var gaugeGrid = FindInParentScopes("GaugeGrid");

                // Six fixed rows totalling 5 + 90 + 12 + 16 + 16 + 5 = 144 units. Row 1 holds the
                // icon and rows 3 and 4 hold the two text lines. Rows 0, 2 and 5 stay empty as
                // spacing.
                gridCell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                gridCell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(90) });
                gridCell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12) });
                gridCell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(16) });
                gridCell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(16) });
                gridCell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                // The first column takes all remaining width for the icon and text. The next
                // column is 1 unit wide and holds no child, so it only separates the two sides.
                // The last column is a fixed 128 units for the actions.
                gridCell.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                gridCell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
                gridCell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(128) });

                var gaugeImage = new MycoImage();
                gaugeImage.SetValue(MycoGrid.ColumnProperty, 0);
                gaugeImage.SetValue(MycoGrid.RowProperty, 1);
                gaugeImage.SetValue(MycoView.HeightRequestProperty, 70d);
                gaugeImage.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Center);
                // The path is resolved against the card's BindingContext, so the gauge item must
                // expose GaugeType with an Icon.
                gaugeImage.SetBinding(MycoImage.SourceProperty, new Binding("GaugeType.Icon"));
                gaugeImage.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Center);
                gridCell.Children.Add(gaugeImage);

                var descriptionLabel = new MycoLabel();
                descriptionLabel.SetValue(MycoGrid.ColumnProperty, 0);
                descriptionLabel.SetValue(MycoGrid.RowProperty, 3);
                descriptionLabel.SetValue(MycoLabel.FontSizeProperty, 14);
                descriptionLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
                descriptionLabel.SetBinding(MycoLabel.TextProperty, new Binding("GaugeType.Description"));
                descriptionLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                gridCell.Children.Add(descriptionLabel);

                var serialNumberLabel = new MycoLabel();
                serialNumberLabel.SetValue(MycoGrid.ColumnProperty, 0);
                serialNumberLabel.SetValue(MycoGrid.RowProperty, 4);
                serialNumberLabel.SetValue(MycoLabel.FontSizeProperty, 14);
                serialNumberLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
                // Unlike the description, this binds directly on the item rather than through
                // GaugeType.
                serialNumberLabel.SetBinding(MycoLabel.TextProperty, new Binding("SerialNumber"));
                serialNumberLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                gridCell.Children.Add(serialNumberLabel);

                var actionsGrid = new MycoGrid();
                actionsGrid.SetValue(MycoGrid.ColumnProperty, 2);
                actionsGrid.SetValue(MycoGrid.RowProperty, 1);
                // Spans rows 1 to 4, giving 90 + 12 + 16 + 16 = 134 units. The two star rows below
                // split this into 67 units each, one for batching and one for live readings.
                actionsGrid.SetValue(MycoGrid.RowSpanProperty, 4);
                actionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                actionsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                actionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var batchGrid = new MycoGrid();
                batchGrid.SetValue(MycoGrid.ColumnProperty, 0);
                batchGrid.SetValue(MycoGrid.RowProperty, 0);
                batchGrid.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Center);
                // Per-item flag: the whole batch block, button and caption, is hidden for gauges
                // that do not support batching.
                batchGrid.SetBinding(MycoView.IsVisibleProperty, new Binding("SupportsBatching"));
                batchGrid.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Center);
                // The Auto row sizes to the 45-unit button and the fixed 14-unit row holds the
                // caption. The 128-unit width matches the outer actions column.
                batchGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                batchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(14) });
                batchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(128) });

                var downloadButton = new MycoImageButton();
                downloadButton.SetValue(MycoGrid.ColumnProperty, 0);
                downloadButton.SetValue(MycoGrid.RowProperty, 0);
                // The command comes from the page-level context held by GaugeGrid, not from the
                // item. The parameter binding on the next line hands the command the card's own
                // item. Because both are bindings, they pick up the contexts when they are
                // assigned after the tree is built.
                downloadButton.SetBinding(MycoImageButton.CommandProperty, new Binding("BindingContext.DownloadBatchesFromGaugeCommand", source: gaugeGrid));
                downloadButton.SetBinding(MycoImageButton.CommandParameterProperty, new Binding("BindingContext", source: gridCell));
                downloadButton.SetValue(MycoView.HeightRequestProperty, 45d);
                downloadButton.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Center);
                downloadButton.SetValue(MycoImage.ImageHeightProperty, 32d);
                downloadButton.SetValue(MycoImage.ImageWidthProperty, 32d);
                downloadButton.SetValue(MycoImage.SourceProperty, ImageSource.FromFile("download.png"));
                downloadButton.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Center);
                downloadButton.SetValue(MycoView.WidthRequestProperty, 45d);
                batchGrid.Children.Add(downloadButton);

                var downloadLabel = new MycoLabel();
                downloadLabel.SetValue(MycoGrid.ColumnProperty, 0);
                downloadLabel.SetValue(MycoGrid.RowProperty, 1);
                downloadLabel.SetValue(MycoLabel.FontSizeProperty, 8);
                downloadLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
                // The caption is resolved once, when the card is built, and is not bound, so it
                // keeps the text produced at that moment.
                downloadLabel.Text = Translate("DownloadBatches");
                downloadLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                downloadLabel.SetValue(MycoLabel.WordWrapProperty, true);
                batchGrid.Children.Add(downloadLabel);
                actionsGrid.Children.Add(batchGrid);

                var liveGrid = new MycoGrid();
                liveGrid.SetValue(MycoGrid.ColumnProperty, 0);
                liveGrid.SetValue(MycoGrid.RowProperty, 1);
                liveGrid.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Center);
                // Same pattern as the batch block, driven by the item's SupportsLive flag.
                liveGrid.SetBinding(MycoView.IsVisibleProperty, new Binding("SupportsLive"));
                liveGrid.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Center);
                liveGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                liveGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(14) });
                liveGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(128) });

                var liveButton = new MycoImageButton();
                liveButton.SetValue(MycoGrid.ColumnProperty, 0);
                liveButton.SetValue(MycoGrid.RowProperty, 0);
                // Same command-and-parameter pairing as the download button, aimed at the
                // live-readings command.
                liveButton.SetBinding(MycoImageButton.CommandProperty, new Binding("BindingContext.LiveReadingsFromGaugeCommand", source: gaugeGrid));
                liveButton.SetBinding(MycoImageButton.CommandParameterProperty, new Binding("BindingContext", source: gridCell));
                liveButton.SetValue(MycoView.HeightRequestProperty, 45d);
                liveButton.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Center);
                liveButton.SetValue(MycoImage.ImageHeightProperty, 32d);
                liveButton.SetValue(MycoImage.ImageWidthProperty, 32d);
                liveButton.SetValue(MycoImage.SourceProperty, ImageSource.FromFile("live.png"));
                liveButton.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Center);
                liveButton.SetValue(MycoView.WidthRequestProperty, 45d);
                liveGrid.Children.Add(liveButton);

                var liveLabel = new MycoLabel();
                liveLabel.SetValue(MycoGrid.ColumnProperty, 0);
                liveLabel.SetValue(MycoGrid.RowProperty, 1);
                liveLabel.SetValue(MycoLabel.FontSizeProperty, 8);
                liveLabel.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
                liveLabel.Text = Translate("LiveReadings");
                liveLabel.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
                liveLabel.SetValue(MycoLabel.WordWrapProperty, true);
                liveGrid.Children.Add(liveLabel);
                actionsGrid.Children.Add(liveGrid);
                gridCell.Children.Add(actionsGrid);

                // Added last, so it is drawn above the icon sharing column 0. Start alignment in
                // row 0, column 0 anchors it to the card's top-left corner, offset down by the
                // 10-unit top margin.
                var disconnectButton = new MycoImageButton();
                disconnectButton.SetValue(MycoView.MarginProperty, new Thickness(0, 10, 0, 0));
                disconnectButton.SetValue(MycoGrid.ColumnProperty, 0);
                disconnectButton.SetValue(MycoGrid.RowProperty, 0);
                disconnectButton.SetBinding(MycoImageButton.CommandProperty, new Binding("BindingContext.DisconnectGaugeCommand", source: gaugeGrid));
                disconnectButton.SetBinding(MycoImageButton.CommandParameterProperty, new Binding("BindingContext", source: gridCell));
                disconnectButton.SetValue(MycoView.HeightRequestProperty, 48d);
                disconnectButton.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Start);
                disconnectButton.SetValue(MycoImage.ImageHeightProperty, 12d);
                disconnectButton.SetValue(MycoImage.ImageWidthProperty, 12d);
                // Visibility comes from the page-level context, not the item, so it shows or hides
                // the button on every card at once.
                disconnectButton.SetBinding(MycoView.IsVisibleProperty, new Binding("BindingContext.SupportsDisconnect", source: gaugeGrid));
                disconnectButton.SetValue(MycoImage.SourceProperty, ImageSource.FromFile("close.png"));
                disconnectButton.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Start);
                disconnectButton.SetValue(MycoView.WidthRequestProperty, 32d);
                gridCell.Children.Add(disconnectButton);

                return gridCell;
            }

            /// <summary>
            /// Returns the first element named `name` found in the scopes of parentValues, checked
            /// in array order. It returns null when nothing matches, and later entries are not
            /// checked once a match is found.
            /// </summary>
            private object FindInParentScopes(string name)
            {
                foreach (var parent in parentValues)
                {
                    var bindable = parent as BindableObject;
                    if (bindable == null)
                        continue;
                    // GetNameScope can return null for objects that carry no scope, hence the
                    // null-conditional before FindByName.
                    var scope = NameScope.GetNameScope(bindable);
                    var element = scope?.FindByName(name);
                    if (element != null)
                        return element;
                }
                return null;
            }

            private static string Translate(string key)
            {
                // ProvideValue is called with no service provider, and its result is cast with an
                // explicit cast. A null result passes through as null, while a non-string result
                // would throw InvalidCastException.
                return (string)new TranslateExtension { Text = key }.ProvideValue(null);
            }
        }
    }
}
