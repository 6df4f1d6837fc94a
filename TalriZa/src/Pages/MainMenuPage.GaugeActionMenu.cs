/*
 * Builds the main menu page and, in code, the data template for each gauge cell in a list. The
 * constructor sets up a relayout command, the template and a MainMenuViewModel as binding context,
 * which OnSizeAllocated then feeds the page size. LoadDataTemplate composes each cell from a
 * framed fixed-size grid, an icon, two info labels, two action buttons and a disconnect button.
 * Visibility and text bindings resolve against the cell's own item, while command bindings go
 * through the GaugeGrid element's BindingContext and pass the cell's item as parameter.
 * PlaceInGrid, AddRows and AddColumns set grid positions and append definitions in call order.
 */
using Galtadex.Mobile;
using TalriZa.Portable;
using TalriZa.Portable.Extensions;
using TalriZa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainMenuPage : FreshBasePage
	{
		public MainMenuPage()
		{
			this.InitializeComponent();
            // On Android the window resizes when the soft keyboard opens instead of panning the
            // content.
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetWindowSoftInputModeAdjust(
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);

            // Clearing the content before reassigning the same grid forces the container to lay it
            // out again; setting the identical value alone would not register as a change.
            this.relayoutCommand = new MycoCommand((p) =>
            {
                this.parentContainer.Content = null;
                this.parentContainer.Content = this.grid;
            });

            // The factory runs once per realised cell, so every cell gets its own view tree.
            this.loadDataTemplate = new DataTemplate(this.LoadDataTemplate);

            // OnSizeAllocated casts BindingContext to MainMenuViewModel, so replacing it with
            // another type makes that cast throw.
            BindingContext = new MainMenuViewModel();
            this.BackgroundColor = PortableUtils.BackgroundColor;
        }

		/// <summary>
		/// Base is called first; the view model then takes the size to recompute its layout on each
		/// allocation.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			((MainMenuViewModel)this.BindingContext).CalculateViewSize(width, height);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
            // Drops any subscription this page holds for that message each time it appears.
            MessagingCenter.Unsubscribe<object>(this, Functions.REQUEST_READINGS_RELEASE_FROM_ANALYSIS);
            PortableUtils.MinimizeStatusbar(false);
		}

		private object LoadDataTemplate()
		{
			var gridCell = new MycoGrid();
			gridCell.SetValue(MycoView.BackgroundColorProperty, new Color(1, 1, 1, 0.8));
			// Fixed sizes give a cell of 149 units tall (10+95+2+16+16+10) and 302 wide
			// (165+1+128+8); rows 0, 2 and 5 are spacers, row 1 holds the icon and rows 3 and 4
			// the labels.
			AddRows(gridCell, new GridLength(10), new GridLength(95), new GridLength(2), new GridLength(16), new GridLength(16), new GridLength(10));
			AddColumns(gridCell, new GridLength(165), new GridLength(1), new GridLength(128), new GridLength(8));

			var frame = new MycoShapeView();
			// Spanning all 4 columns and 6 rows, the frame outlines the whole cell; it is added
			// first so later children draw over it.
			PlaceInGrid(frame, 0, 0);
			frame.SetValue(MycoGrid.ColumnSpanProperty, 4);
			frame.SetValue(MycoGrid.RowSpanProperty, 6);
			frame.SetValue(MycoShapeView.IsFrameProperty, true);
			frame.SetValue(MycoShapeView.ShapeProperty, MycoShapes.Rectangle);
			frame.SetValue(MycoShapeView.ShapeColorProperty, new Color(0.2, 0.2, 0.2, 1));
			gridCell.Children.Add(frame);

			var icon = new MycoImage();
			PlaceInGrid(icon, 0, 1);
			icon.SetValue(MycoView.HeightRequestProperty, 95d);
			icon.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Center);
			icon.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Center);
			icon.SetBinding(MycoImage.SourceProperty, new Binding("GaugeType.Icon"));
			gridCell.Children.Add(icon);

			gridCell.Children.Add(CreateInfoLabel(3, "GaugeType.Description"));
			gridCell.Children.Add(CreateInfoLabel(4, "SerialNumber"));

			var actions = new MycoGrid();
			// Placed in column 2 from row 1 with a span of 4, the actions grid is 129 units tall
			// (95+2+16+16), split into two equal star rows.
			PlaceInGrid(actions, 2, 1);
			actions.SetValue(MycoGrid.RowSpanProperty, 4);
			AddRows(actions, GridLength.Star, GridLength.Star);
			AddColumns(actions, GridLength.Star);
			// Row 0 holds the batch download action and row 1 the live readings action, each
			// hidden when its flag on the item is false.
			actions.Children.Add(CreateGaugeAction(gridCell, 0, "SupportsBatching", "BindingContext.DownloadBatchesFromGaugeCommand", "download.png", "DownloadBatches"));
			actions.Children.Add(CreateGaugeAction(gridCell, 1, "SupportsLive", "BindingContext.LiveReadingsFromGaugeCommand", "live.png", "LiveReadings"));
			gridCell.Children.Add(actions);

			var disconnectButton = new MycoImageButton();
			disconnectButton.SetValue(MycoView.MarginProperty, new Thickness(0, 10, 0, 0));
			// Sits at the top-left of the cell with Start alignment and a 10-unit top margin.
			PlaceInGrid(disconnectButton, 0, 0);
			disconnectButton.SetBinding(MycoImageButton.CommandProperty, new Binding("BindingContext.DisconnectGaugeCommand", source: this.GaugeGrid));
			// The parameter is the cell's item, so the command learns which gauge to disconnect.
			disconnectButton.SetBinding(MycoImageButton.CommandParameterProperty, new Binding("BindingContext", source: gridCell));
			disconnectButton.SetBinding(MycoView.IsVisibleProperty, new Binding("BindingContext.SupportsDisconnect", source: this.GaugeGrid));
			disconnectButton.SetValue(MycoView.HeightRequestProperty, 48d);
			disconnectButton.SetValue(MycoView.WidthRequestProperty, 32d);
			disconnectButton.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Start);
			disconnectButton.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Start);
			disconnectButton.SetValue(MycoImage.ImageHeightProperty, 12d);
			disconnectButton.SetValue(MycoImage.ImageWidthProperty, 12d);
			disconnectButton.SetValue(MycoImage.SourceProperty, ImageSource.FromFile("close.png"));
			gridCell.Children.Add(disconnectButton);

			// The 2-unit bottom margin separates consecutive cells in the list.
			var container = new MycoContainer
			{
				Margin = new Thickness(0, 0, 0, 2),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
			};
			container.SetValue(MycoContainer.ContentProperty, gridCell);

			return new ViewCell { View = container };
		}

		/// <summary>
		/// Always placed in column 0, with the text bound to a path on the cell's item.
		/// </summary>
		private static MycoLabel CreateInfoLabel(int row, string path)
		{
			var label = new MycoLabel();
			PlaceInGrid(label, 0, row);
			label.SetValue(MycoLabel.FontSizeProperty, 16);
			label.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
			label.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
			label.SetBinding(MycoLabel.TextProperty, new Binding(path));
			return label;
		}

		/// <summary>
		/// Command comes from the GaugeGrid context via commandPath; visibility and the command
		/// parameter come from the cell's item.
		/// </summary>
		private MycoGrid CreateGaugeAction(MycoGrid gridCell, int row, string visibilityPath, string commandPath, string iconFile, string textKey)
		{
			var action = new MycoGrid();
			PlaceInGrid(action, 0, row);
			action.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Center);
			action.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Center);
			action.SetBinding(MycoView.IsVisibleProperty, new Binding(visibilityPath));
			AddRows(action, GridLength.Auto, new GridLength(14));
			AddColumns(action, new GridLength(128));

			var button = new MycoImageButton();
			PlaceInGrid(button, 0, 0);
			button.SetBinding(MycoImageButton.CommandProperty, new Binding(commandPath, source: this.GaugeGrid));
			button.SetBinding(MycoImageButton.CommandParameterProperty, new Binding("BindingContext", source: gridCell));
			button.SetValue(MycoView.HeightRequestProperty, 45d);
			button.SetValue(MycoView.WidthRequestProperty, 45d);
			button.SetValue(MycoView.HorizontalOptionsProperty, LayoutOptions.Center);
			button.SetValue(MycoView.VerticalOptionsProperty, LayoutOptions.Center);
			button.SetValue(MycoImage.ImageHeightProperty, 32d);
			button.SetValue(MycoImage.ImageWidthProperty, 32d);
			button.SetValue(MycoImage.SourceProperty, ImageSource.FromFile(iconFile));
			action.Children.Add(button);

			var label = new MycoLabel();
			PlaceInGrid(label, 0, 1);
			label.SetValue(MycoLabel.FontSizeProperty, 8);
			label.SetValue(MycoLabel.HorizontalTextAlignmentProperty, TextAlignment.Center);
			label.SetValue(MycoLabel.VerticalTextAlignmentProperty, TextAlignment.Center);
			label.SetValue(MycoLabel.WordWrapProperty, true);
			// The translation is resolved once with no service provider and assigned as plain
			// text, so it is not rebound later.
			label.Text = (string)((IMarkupExtension)new TranslateExtension { Text = textKey }).ProvideValue(null);
			action.Children.Add(label);

			return action;
		}

		/// <summary>
		/// Arguments are column then row, so PlaceInGrid(actions, 2, 1) means column 2, row 1.
		/// </summary>
		private static void PlaceInGrid(BindableObject view, int column, int row)
		{
			view.SetValue(MycoGrid.ColumnProperty, column);
			view.SetValue(MycoGrid.RowProperty, row);
		}

		/// <summary>
		/// Definitions are appended, so each call adds to any rows already defined.
		/// </summary>
		private static void AddRows(MycoGrid target, params GridLength[] heights)
		{
			foreach (var height in heights)
				target.RowDefinitions.Add(new RowDefinition { Height = height });
		}

		private static void AddColumns(MycoGrid target, params GridLength[] widths)
		{
			foreach (var width in widths)
				target.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
		}
	}
}
