/*
 * Shows the main menu as a vertically swiping carousel built from a fixed list of five entries
 * plus extra entries switched on by user settings. The constructor gets the list once, builds a
 * row template that binds each row's icon, text and tap command, and sets the carousel as the page
 * content. Tapping a row runs MenuItemSelectedCommand from RepeaterView's binding context with
 * that row's MainMenuItem.
 */
using System;
using System.Collections.Generic;
using Galtadex.Mobile;
using TalriZa.Managers;
using TalriZa.ModelView;
using TalriZa.Models;
using TalriZa.Pages;
using TalriZa.Pages.MenuPages;
using Xamarin.Forms;
using Xamarin.Forms.CarouselView;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
    /// <summary>
    /// Main menu page.
    /// </summary>

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuPage : FreshBasePage
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="T:TalriZa.Pages.MainMenuPage"/> class.
		/// </summary>
		public MainMenuPage()
		{

			// Settings are read only while this list is built, so changing one later does not
			// alter the carousel already on screen.
			List<MainMenuItem> src = GetMainMenuItems();

			// The factory builds a separate view tree for each row the carousel creates.
			var template =
				new DataTemplate(() =>
				{

					var container = new MycoContainer();
					var rootGrid = new MycoGrid
					{
						ColumnSpacing = 0,
						RowSpacing = 0
					};


					// Row 0 is the 60-unit body, and row 1 is a half-unit strip that serves as the
					// divider, so each row is 60.5 units tall.
					rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
					rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Absolute) });

					// Column widths are 60 for the icon and 15 as a gap, and the text gets
					// whatever width is left.
					rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
					rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) });
					rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

					// The grid info reads as column, row, span, so the button covers all three
					// columns of row 0 and the whole row responds to a tap.
					var rootButton = new MycoLabelButton()
					{
						Grid = new MycoGridInfo(0, 0, 3),
					};

					// The row's own binding context is its MainMenuItem, so the command is taken
					// from RepeaterView's context, and "." passes the item itself as the
					// parameter.
					rootButton.SetBinding(MycoLabelButton.CommandProperty, new Binding("BindingContext.MenuItemSelectedCommand", source: RepeaterView));
					rootButton.SetBinding(MycoLabelButton.CommandParameterProperty, new Binding("."));

					rootGrid.Children.Add(rootButton);

					var imageText = new MycoImage()
					{
						Grid = new MycoGridInfo(0, 0),
						HeightRequest = 40,
						VerticalOptions = LayoutOptions.Center,
						WidthRequest = 40,

					};
					// ImageSource holds an image file name taken from the item list.
					imageText.SetBinding(MycoImage.SourceProperty, "ImageSource");
					rootGrid.Children.Add(imageText);


					var textLable = new MycoLabel()
					{
						Grid = new MycoGridInfo(2, 0),

						FontAttributes = FontAttributes.Bold,
						FontSize = 16,

						VerticalTextAlignment = TextAlignment.Center,

						TextColor = Color.FromRgba(0.2, 0.2, 0.2, 1)
					};
					textLable.SetBinding(MycoLabel.TextProperty, "Text");
					rootGrid.Children.Add(textLable);

					// Covers all three columns of row 1, which draws the divider under each entry.
					var bottomLine = new MycoView
					{
						Grid = new MycoGridInfo(0, 1, 3),
						BackgroundColor = Color.FromRgba(0.8, 0.8, 0.8, 1)
					};
					rootGrid.Children.Add(bottomLine);

					container.Content = rootGrid;

					return container;
				});

			// Arrow navigation is off and swiping is on, so a vertical swipe is the only way to
			// move between entries.
			Content = new MycoContainer()
			{
				ContentView = new CarouselViewControl()
				{
					ItemsSource = src,
					ItemTemplate = template,

					ArrowIconColor = Color.DarkGray,
					IndicatorsTintColor = Color.FromRgb(27, 34, 102),
					Orientation = CarouselViewOrientation.Vertical,
					HorizontalOptions = LayoutOptions.StartAndExpand,


					IsArrowNavigationEnabled = false,
					IsSwipingEnabled = true
				},
			};
		}

		#endregion

		#region Public API

		/// <summary>
		/// Each call returns a new list whose first five entries are always the same and in the
		/// same order.
		/// </summary>
		public static List<MainMenuItem> GetMainMenuItems()
		{
			var items = new List<MainMenuItem>()
			{
				new MainMenuItem() { Text = Strings.MAINMENU_MEASURE, ImageSource = "MeasurementIconSmallYellow.png", Action = MainMenuAction.Measurement },
				new MainMenuItem() { Text = Strings.MAINMENU_JOBS, ImageSource = "frameIconSmallYellow.png", Action = MainMenuAction.Jobs },
				new MainMenuItem() { Text = Strings.MAINMENU_TOTALS, ImageSource = "chartIconSmallYellow.png", Action = MainMenuAction.Totals },
				new MainMenuItem() { Text = Strings.SETTINGS_TITLE, ImageSource = "settingsIconSmallYellow.png", Action = MainMenuAction.Settings },
				new MainMenuItem() { Text = Strings.MAINMENU_KEYBOARD, ImageSource = "keyboardIconSmallYellow.png", Action = MainMenuAction.KeyboardMacros }
			};

			// Optional entries are appended in the order of these checks; for example, with only
			// cloud sync and guns enabled the list has seven items and ends with RemoteBackup,
			// then Guns.
			if (UserSettingsManager.OdbConnectionIsEnabled)
			{
				items.Add(new MainMenuItem() { Text = Strings.MAINMENU_ODB_SCAN, ImageSource = "odbIconSmallYellow.png", Action = MainMenuAction.OdbScan });
			}

			if (UserSettingsManager.VehicleMassFlowConnectionIsEnabled)
			{
				items.Add(new MainMenuItem() { Text = Strings.MAINMENU_MASS_FLOW_METER, ImageSource = "VehicleMassFlowIconSmallYellow.png", Action = MainMenuAction.VehicleMassFlow });
			}

			if (UserSettingsManager.CloudSyncIsEnabled)
			{
				items.Add(new MainMenuItem() { Text = Strings.MAINMENU_REMOTE_BACKUP, ImageSource = "cloudIconSmallYellow.png", Action = MainMenuAction.RemoteBackup });
			}
			if (UserSettingsManager.ProbesConnectionIsEnabled)
			{
				items.Add(new MainMenuItem() { Text = Strings.MANAGE_PROBES, ImageSource = "Manage_Probes.png", Action = MainMenuAction.Probes });
			}
			if (UserSettingsManager.GunsConnectionIsEnabled)
			{
				items.Add(new MainMenuItem() { Text = Strings.MANAGE_GUNS, ImageSource = "Manage_Guns.png", Action = MainMenuAction.Guns });
			}
			return items;
		}

		#endregion
	}
}
