/*
 * Builds the visual tree for one row of the projects list. Each row is a ViewCell whose grid shows
 * an icon, a title with up to three header/value label pairs, a cloud marker and an info button,
 * above a thin divider line. LoadDataTemplate creates every element, gives them one shared name
 * scope, sets fixed layout values and wires the bindings. Bindings with no source resolve against
 * the row's item, while the command bindings reach the list's own BindingContext through the
 * element named ListView. That element and the value converters are found by FindByName and
 * FindResource. Both walk parentValues in order, so parentValues must be set before
 * LoadDataTemplate runs.
 */
namespace TalriZa.Pages {
	public partial class ProjectsPage : global::Galtadex.Mobile.FreshBasePage {
		private sealed partial class ProjectCellTemplate {
			/// <summary>
			/// Objects searched in array order by FindByName and FindResource. The first entry that
			/// yields a match wins, so an earlier entry shadows a later one holding the same name
			/// or key. A null array makes either helper throw a NullReferenceException when its
			/// foreach enumerates it, and LoadDataTemplate calls both.
			/// </summary>
			internal object[] parentValues;
			internal ProjectsPage root;

			/// <summary>
			/// Creates a fresh ViewCell on every call, so each row gets its own element instances
			/// and bindings, and nothing is cached between calls. The steps run in this order:
			/// create all elements, give them one name scope, configure each one and add it to its
			/// parent grid, wrap the outer grid in a container, and return the cell.
			/// </summary>
			internal object LoadDataTemplate ()
			{
				// All elements are created up front, before any property is set, so the name-scope
				// assignments below can cover the whole tree in one pass.
				var contentRow = new global::Xamarin.Forms.RowDefinition ();	// <RowDefinition>
				var dividerRow = new global::Xamarin.Forms.RowDefinition ();	// <RowDefinition>
				var iconColumn = new global::Xamarin.Forms.ColumnDefinition ();	// <ColumnDefinition>
				var textColumn = new global::Xamarin.Forms.ColumnDefinition ();	// <ColumnDefinition>
				var cloudColumn = new global::Xamarin.Forms.ColumnDefinition ();	// <ColumnDefinition>
				var infoColumn = new global::Xamarin.Forms.ColumnDefinition ();	// <ColumnDefinition>
				var checkImage = new global::Galtadex.Mobile.MycoCheckImage ();
				var selectButton = new global::Galtadex.Mobile.MycoLabelButton ();
				var titleRow = new global::Xamarin.Forms.RowDefinition ();	// <RowDefinition>
				var label0Row = new global::Xamarin.Forms.RowDefinition ();	// <RowDefinition>
				var label1Row = new global::Xamarin.Forms.RowDefinition ();	// <RowDefinition>
				var label2Row = new global::Xamarin.Forms.RowDefinition ();	// <RowDefinition>
				var headerColumn = new global::Xamarin.Forms.ColumnDefinition ();	// <ColumnDefinition>
				var valueColumn = new global::Xamarin.Forms.ColumnDefinition ();	// <ColumnDefinition>
				var titleLabel = new global::Galtadex.Mobile.MycoLabel ();
				var header0Label = new global::Galtadex.Mobile.MycoLabel ();
				var value0Label = new global::Galtadex.Mobile.MycoLabel ();
				var header1Label = new global::Galtadex.Mobile.MycoLabel ();
				var value1Label = new global::Galtadex.Mobile.MycoLabel ();
				var header2Label = new global::Galtadex.Mobile.MycoLabel ();
				var value2Label = new global::Galtadex.Mobile.MycoLabel ();
				var textGrid = new global::Galtadex.Mobile.MycoGrid ();	// <MycoGrid Padding="5, 10, 5, 10">
				var cloudImage = new global::Galtadex.Mobile.MycoImage ();	// <MycoImage IsVisible="{Binding CloudSynchronise}">
				var infoButton = new global::Galtadex.Mobile.MycoImageButton ();	// <MycoImageButton BindingContext="{Binding BindingContext, Source={x:Reference ListView}}">
				var divider = new global::Galtadex.Mobile.MycoView ();
				var outerGrid = new global::Galtadex.Mobile.MycoGrid ();	// <MycoGrid>
				var container = new global::Galtadex.Mobile.MycoContainer ();
				var projectCell = new global::Xamarin.Forms.ViewCell ();	// <ViewCell.View>
				// A single name scope is shared by the cell and every element under it, and only
				// the cell is registered in it, under the name ProjectCell. This scope is separate
				// from the scopes FindByName searches, which come from the objects in
				// parentValues.
				var namescope = new global::Xamarin.Forms.Internals.NameScope ();
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (projectCell, namescope);
				((global::Xamarin.Forms.Internals.INameScope)namescope).RegisterName ("ProjectCell", projectCell);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (container, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (outerGrid, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (contentRow, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (dividerRow, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (iconColumn, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (textColumn, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (cloudColumn, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (infoColumn, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (checkImage, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (selectButton, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (textGrid, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (titleRow, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (label0Row, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (label1Row, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (label2Row, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (headerColumn, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (valueColumn, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (titleLabel, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (header0Label, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (value0Label, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (header1Label, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (value1Label, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (header2Label, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (value2Label, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (cloudImage, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (infoButton, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (divider, namescope);

				// Zero spacing keeps the four columns flush. It also places the 0.5-high divider
				// row directly under the content row with no gap between them.
				outerGrid.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnSpacingProperty, 0d);	// <MycoGrid ColumnSpacing="0" RowSpacing="0">
				outerGrid.SetValue (global::Galtadex.Mobile.MycoGrid.RowSpacingProperty, 0d);	// <MycoGrid ColumnSpacing="0" RowSpacing="0">
				// Outer grid layout. Row 0 sizes to its content and row 1 is the 0.5-unit divider
				// strip. The columns are a fixed 55-wide icon column, a star text column that
				// takes whatever width is left, an Auto column for the cloud marker, and a fixed
				// 50-wide info column.
				contentRow.SetValue (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("Auto"));	// <RowDefinition Height="Auto">
				outerGrid.RowDefinitions.Add (contentRow);
				dividerRow.SetValue (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("0.5"));	// <RowDefinition Height="0.5">
				outerGrid.RowDefinitions.Add (dividerRow);
				iconColumn.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("55"));	// <ColumnDefinition Width="55">
				outerGrid.ColumnDefinitions.Add (iconColumn);
				// Example: in a 360-wide cell where the Auto column comes out at the cloud
				// marker's 32 width request, the star column receives 360 - 55 - 32 - 50 = 223.
				textColumn.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("*"));	// <ColumnDefinition Width="*">
				outerGrid.ColumnDefinitions.Add (textColumn);
				cloudColumn.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("Auto"));	// <ColumnDefinition Width="Auto">
				outerGrid.ColumnDefinitions.Add (cloudColumn);
				infoColumn.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("50"));	// <ColumnDefinition Width="50">
				outerGrid.ColumnDefinitions.Add (infoColumn);

				// The icon sits in row 0, column 0. A 45 by 45 request plus the 5 margin on each
				// side gives 5 + 45 + 5 = 55, which is exactly the icon column's fixed width.
				// Vertically, 10 + 45 + 10 makes row 0 at least 65 high, since that row is Auto.
				checkImage.SetValue (global::Galtadex.Mobile.MycoView.MarginProperty, new global::Xamarin.Forms.Thickness (5d, 10d, 5d, 10d));	// <CheckImage Margin="5, 10, 5, 10">
				checkImage.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 0);	// <CheckImage Grid.Column="0">
				checkImage.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 0);	// <CheckImage Grid.Row="0">
				checkImage.SetValue (global::Galtadex.Mobile.MycoView.HeightRequestProperty, 45d);	// <CheckImage HeightRequest="45">
				// IsCheckable and Selected are read from the row item. The long-press command is
				// read from the ListView's BindingContext, and the "." path passes the row item
				// itself as the parameter, so the handler receives the project that was pressed.
				checkImage.SetBinding (global::Galtadex.Mobile.MycoCheckImage.IsCheckableProperty, new global::Xamarin.Forms.Binding ("IsCheckable"));
				checkImage.SetBinding (global::Galtadex.Mobile.MycoCheckImage.IsSelectedProperty, new global::Xamarin.Forms.Binding ("Selected"));
				checkImage.SetBinding (global::Galtadex.Mobile.MycoCheckImage.LongPressCommandProperty, new global::Xamarin.Forms.Binding ("BindingContext.SingleItemSelectCommand", source: FindByName ("ListView")));
				checkImage.SetBinding (global::Galtadex.Mobile.MycoCheckImage.LongPressCommandParameterProperty, new global::Xamarin.Forms.Binding ("."));
				// The icon shown is a fixed image file; only checkability and selection vary per
				// row.
				checkImage.SetValue (global::Galtadex.Mobile.MycoCheckImage.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter ().ConvertFromInvariantString ("project.png"));	// <CheckImage Source="project.png">
				checkImage.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);	// <CheckImage VerticalOptions="Center">
				checkImage.SetValue (global::Galtadex.Mobile.MycoView.WidthRequestProperty, 45d);	// <CheckImage WidthRequest="45">
				outerGrid.Children.Add (checkImage);

				// Tap target that spans the text and cloud columns (1 and 2) of row 0. It is added
				// before textGrid and cloudImage, so those later children are drawn over it in the
				// same cells.
				selectButton.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 1);	// <LabelButton Grid.Column="1" Grid.ColumnSpan="2">
				selectButton.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnSpanProperty, 2);	// <LabelButton Grid.Column="1" Grid.ColumnSpan="2">
				selectButton.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 0);	// <LabelButton Grid.Row="0">
				selectButton.SetValue (global::Galtadex.Mobile.MycoLabelButton.BackgroundColorToggleProperty, false);	// <LabelButton BackgroundColorToggle="false">
				// A tap runs ProjectItemSelectedCommand and a long press runs
				// SingleItemSelectCommand. Both commands come from the ListView's BindingContext
				// and both get the row item through ".", so a long press here does the same thing
				// as a long press on the icon.
				selectButton.SetBinding (global::Galtadex.Mobile.MycoLabelButton.CommandProperty, new global::Xamarin.Forms.Binding ("BindingContext.ProjectItemSelectedCommand", source: FindByName ("ListView")));
				selectButton.SetBinding (global::Galtadex.Mobile.MycoLabelButton.CommandParameterProperty, new global::Xamarin.Forms.Binding ("."));
				selectButton.SetBinding (global::Galtadex.Mobile.MycoLabelButton.LongPressCommandProperty, new global::Xamarin.Forms.Binding ("BindingContext.SingleItemSelectCommand", source: FindByName ("ListView")));
				selectButton.SetBinding (global::Galtadex.Mobile.MycoLabelButton.LongPressCommandParameterProperty, new global::Xamarin.Forms.Binding ("."));
				outerGrid.Children.Add (selectButton);

				// The inner grid occupies column 1 only, so it never reaches the cloud or info
				// columns. Its 5/10 padding narrows the text area: a 223-wide column leaves 223 -
				// 5 - 5 = 213 for the two star columns, or 106.5 each.
				textGrid.SetValue (global::Galtadex.Mobile.MycoGrid.PaddingProperty, new global::Xamarin.Forms.Thickness (5d, 10d, 5d, 10d));	// <MycoGrid Padding="5, 10, 5, 10">
				textGrid.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 1);	// <MycoGrid Grid.Column="1">
				textGrid.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 0);	// <MycoGrid Grid.Row="0">
				textGrid.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);	// <MycoGrid VerticalOptions="Center">
				// The title row is fixed at 25 high. Each of the next three rows gets its height
				// from Labels[i].Enabled through booleanToGridLengthConverter, the same flag that
				// sets the visibility of that row's two labels.
				titleRow.SetValue (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("25"));	// <RowDefinition Height="25">
				textGrid.RowDefinitions.Add (titleRow);
				// FindResource runs here once for every cell created. If the key is found nowhere
				// it returns null, the cast gives a null converter, and the binding is built
				// without one. If the resource exists but is not an IValueConverter, the cast
				// throws InvalidCastException. Only indexes 0 to 2 of Labels have rows, so any
				// further entries are not shown.
				label0Row.SetBinding (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.Binding ("Labels[0].Enabled", converter: (global::Xamarin.Forms.IValueConverter)FindResource ("booleanToGridLengthConverter")));
				textGrid.RowDefinitions.Add (label0Row);
				label1Row.SetBinding (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.Binding ("Labels[1].Enabled", converter: (global::Xamarin.Forms.IValueConverter)FindResource ("booleanToGridLengthConverter")));
				textGrid.RowDefinitions.Add (label1Row);
				label2Row.SetBinding (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.Binding ("Labels[2].Enabled", converter: (global::Xamarin.Forms.IValueConverter)FindResource ("booleanToGridLengthConverter")));
				textGrid.RowDefinitions.Add (label2Row);
				// Two equal star columns split the padded width in half, with headers in the left
				// half and values in the right half.
				headerColumn.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("*"));	// <ColumnDefinition Width="*">
				textGrid.ColumnDefinitions.Add (headerColumn);
				valueColumn.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("*"));	// <ColumnDefinition Width="*">
				textGrid.ColumnDefinitions.Add (valueColumn);

				// The title spans both inner columns in the fixed 25-high row 0. It is bold at
				// size 16 and shows the item's Text.
				titleLabel.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 0);	// <MycoLabel Grid.Column="0" Grid.ColumnSpan="2">
				titleLabel.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnSpanProperty, 2);	// <MycoLabel Grid.Column="0" Grid.ColumnSpan="2">
				titleLabel.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 0);	// <MycoLabel Grid.Row="0">
				titleLabel.SetValue (global::Galtadex.Mobile.MycoLabel.FontAttributesProperty, global::Xamarin.Forms.FontAttributes.Bold);	// <MycoLabel FontAttributes="Bold">
				titleLabel.SetValue (global::Galtadex.Mobile.MycoLabel.FontSizeProperty, 16);	// <MycoLabel FontSize="16">
				titleLabel.SetBinding (global::Galtadex.Mobile.MycoLabel.TextProperty, new global::Xamarin.Forms.Binding ("Text"));
				// The title uses a dark gray, while the header and value labels below use a
				// lighter gray at 0.666667.
				titleLabel.SetValue (global::Galtadex.Mobile.MycoLabel.TextColorProperty, new global::Xamarin.Forms.Color (0.2, 0.2, 0.2, 1d));
				titleLabel.SetValue (global::Galtadex.Mobile.MycoLabel.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);	// <MycoLabel VerticalTextAlignment="Center">
				textGrid.Children.Add (titleLabel);

				// Every label pair follows one pattern. The header goes in column 0 and the value
				// in column 1, both in row i + 1 for Labels[i], both size 14 and gray, and both
				// visible only while Labels[i].Enabled is true. Adding a fourth pair would need
				// another row definition as well as both labels.
				header0Label.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 0);	// <MycoLabel Grid.Column="0">
				header0Label.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 1);	// <MycoLabel Grid.Row="1">
				header0Label.SetValue (global::Galtadex.Mobile.MycoLabel.FontSizeProperty, 14);	// <MycoLabel FontSize="14">
				header0Label.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel HorizontalOptions="Fill">
				header0Label.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("Labels[0].Enabled"));	// <MycoLabel IsVisible="{Binding Labels[0].Enabled}">
				header0Label.SetBinding (global::Galtadex.Mobile.MycoLabel.TextProperty, new global::Xamarin.Forms.Binding ("Labels[0].Header"));	// <MycoLabel Text="{Binding Labels[0].Header}">
				header0Label.SetValue (global::Galtadex.Mobile.MycoLabel.TextColorProperty, new global::Xamarin.Forms.Color (0.666667, 0.666667, 0.666667, 1d));	// <MycoLabel TextColor="0.666667, 0.666667, 0.666667, 1.000000">
				header0Label.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel VerticalOptions="Fill">
				header0Label.SetValue (global::Galtadex.Mobile.MycoLabel.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);	// <MycoLabel VerticalTextAlignment="Center">
				textGrid.Children.Add (header0Label);

				// Horizontal Fill combined with End text alignment lets the value use its whole
				// half of the grid while its text sits against the right edge.
				value0Label.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 1);	// <MycoLabel Grid.Column="1">
				value0Label.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 1);	// <MycoLabel Grid.Row="1">
				value0Label.SetValue (global::Galtadex.Mobile.MycoLabel.FontSizeProperty, 14);	// <MycoLabel FontSize="14">
				value0Label.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel HorizontalOptions="Fill">
				value0Label.SetValue (global::Galtadex.Mobile.MycoLabel.HorizontalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.End);	// <MycoLabel HorizontalTextAlignment="End">
				value0Label.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("Labels[0].Enabled"));	// <MycoLabel IsVisible="{Binding Labels[0].Enabled}">
				value0Label.SetBinding (global::Galtadex.Mobile.MycoLabel.TextProperty, new global::Xamarin.Forms.Binding ("Labels[0].Value"));	// <MycoLabel Text="{Binding Labels[0].Value}">
				value0Label.SetValue (global::Galtadex.Mobile.MycoLabel.TextColorProperty, new global::Xamarin.Forms.Color (0.666667, 0.666667, 0.666667, 1d));	// <MycoLabel TextColor="0.666667, 0.666667, 0.666667, 1.000000">
				value0Label.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel VerticalOptions="Fill">
				value0Label.SetValue (global::Galtadex.Mobile.MycoLabel.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);	// <MycoLabel VerticalTextAlignment="Center">
				textGrid.Children.Add (value0Label);

				// Second pair: it reads Labels[1] and sits in row 2, under the first pair.
				header1Label.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 0);	// <MycoLabel Grid.Column="0">
				header1Label.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 2);	// <MycoLabel Grid.Row="2">
				header1Label.SetValue (global::Galtadex.Mobile.MycoLabel.FontSizeProperty, 14);	// <MycoLabel FontSize="14">
				header1Label.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel HorizontalOptions="Fill">
				header1Label.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("Labels[1].Enabled"));	// <MycoLabel IsVisible="{Binding Labels[1].Enabled}">
				header1Label.SetBinding (global::Galtadex.Mobile.MycoLabel.TextProperty, new global::Xamarin.Forms.Binding ("Labels[1].Header"));	// <MycoLabel Text="{Binding Labels[1].Header}">
				header1Label.SetValue (global::Galtadex.Mobile.MycoLabel.TextColorProperty, new global::Xamarin.Forms.Color (0.666667, 0.666667, 0.666667, 1d));	// <MycoLabel TextColor="0.666667, 0.666667, 0.666667, 1.000000">
				header1Label.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel VerticalOptions="Fill">
				header1Label.SetValue (global::Galtadex.Mobile.MycoLabel.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);	// <MycoLabel VerticalTextAlignment="Center">
				textGrid.Children.Add (header1Label);

				// The value for Labels[1] is right-aligned in column 1, mirroring value0Label.
				value1Label.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 1);	// <MycoLabel Grid.Column="1">
				value1Label.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 2);	// <MycoLabel Grid.Row="2">
				value1Label.SetValue (global::Galtadex.Mobile.MycoLabel.FontSizeProperty, 14);	// <MycoLabel FontSize="14">
				value1Label.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel HorizontalOptions="Fill">
				value1Label.SetValue (global::Galtadex.Mobile.MycoLabel.HorizontalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.End);	// <MycoLabel HorizontalTextAlignment="End">
				value1Label.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("Labels[1].Enabled"));	// <MycoLabel IsVisible="{Binding Labels[1].Enabled}">
				value1Label.SetBinding (global::Galtadex.Mobile.MycoLabel.TextProperty, new global::Xamarin.Forms.Binding ("Labels[1].Value"));
				value1Label.SetValue (global::Galtadex.Mobile.MycoLabel.TextColorProperty, new global::Xamarin.Forms.Color (0.666667, 0.666667, 0.666667, 1d));	// <MycoLabel TextColor="0.666667, 0.666667, 0.666667, 1.000000">
				value1Label.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel VerticalOptions="Fill">
				value1Label.SetValue (global::Galtadex.Mobile.MycoLabel.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);	// <MycoLabel VerticalTextAlignment="Center">
				textGrid.Children.Add (value1Label);

				// Third and last pair: it reads Labels[2] and sits in row 3, the final row of
				// textGrid.
				header2Label.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 0);	// <MycoLabel Grid.Column="0">
				header2Label.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 3);	// <MycoLabel Grid.Row="3">
				header2Label.SetValue (global::Galtadex.Mobile.MycoLabel.FontSizeProperty, 14);	// <MycoLabel FontSize="14">
				header2Label.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel HorizontalOptions="Fill">
				header2Label.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("Labels[2].Enabled"));	// <MycoLabel IsVisible="{Binding Labels[2].Enabled}">
				header2Label.SetBinding (global::Galtadex.Mobile.MycoLabel.TextProperty, new global::Xamarin.Forms.Binding ("Labels[2].Header"));	// <MycoLabel Text="{Binding Labels[2].Header}">
				header2Label.SetValue (global::Galtadex.Mobile.MycoLabel.TextColorProperty, new global::Xamarin.Forms.Color (0.666667, 0.666667, 0.666667, 1d));	// <MycoLabel TextColor="0.666667, 0.666667, 0.666667, 1.000000">
				header2Label.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel VerticalOptions="Fill">
				header2Label.SetValue (global::Galtadex.Mobile.MycoLabel.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);	// <MycoLabel VerticalTextAlignment="Center">
				textGrid.Children.Add (header2Label);

				// The value for Labels[2] completes row 3; no further label rows exist in this
				// template.
				value2Label.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 1);	// <MycoLabel Grid.Column="1">
				value2Label.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 3);	// <MycoLabel Grid.Row="3">
				value2Label.SetValue (global::Galtadex.Mobile.MycoLabel.FontSizeProperty, 14);	// <MycoLabel FontSize="14">
				value2Label.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel HorizontalOptions="Fill">
				value2Label.SetValue (global::Galtadex.Mobile.MycoLabel.HorizontalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.End);	// <MycoLabel HorizontalTextAlignment="End">
				value2Label.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("Labels[2].Enabled"));	// <MycoLabel IsVisible="{Binding Labels[2].Enabled}">
				value2Label.SetBinding (global::Galtadex.Mobile.MycoLabel.TextProperty, new global::Xamarin.Forms.Binding ("Labels[2].Value"));	// <MycoLabel Text="{Binding Labels[2].Value}">
				value2Label.SetValue (global::Galtadex.Mobile.MycoLabel.TextColorProperty, new global::Xamarin.Forms.Color (0.666667, 0.666667, 0.666667, 1d));	// <MycoLabel TextColor="0.666667, 0.666667, 0.666667, 1.000000">
				value2Label.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel VerticalOptions="Fill">
				value2Label.SetValue (global::Galtadex.Mobile.MycoLabel.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);	// <MycoLabel VerticalTextAlignment="Center">
				textGrid.Children.Add (value2Label);

				// textGrid joins the outer grid only after its rows, columns and children are all
				// set. Its cell in the outer grid comes from the Column/Row values attached
				// earlier, not from the order in which it is added.
				outerGrid.Children.Add (textGrid);	// <MycoGrid><MycoGrid Padding="5, 10, 5, 10">

				// The cloud marker sits in the Auto column and is visible only while the item's
				// CloudSynchronise is true. It has a 32-wide, 48-high request with the image drawn
				// at 32 by 32, centred both ways.
				cloudImage.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 2);	// <MycoImage Grid.Column="2">
				cloudImage.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 0);	// <MycoImage Grid.Row="0">
				cloudImage.SetValue (global::Galtadex.Mobile.MycoView.HeightRequestProperty, 48d);	// <MycoImage HeightRequest="48">
				cloudImage.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);	// <MycoImage HorizontalOptions="Center">
				cloudImage.SetValue (global::Galtadex.Mobile.MycoImage.ImageHeightProperty, 32d);	// <MycoImage ImageHeight="32">
				cloudImage.SetValue (global::Galtadex.Mobile.MycoImage.ImageWidthProperty, 32d);	// <MycoImage ImageWidth="32">
				cloudImage.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("CloudSynchronise"));	// <MycoImage IsVisible="{Binding CloudSynchronise}">
				cloudImage.SetValue (global::Galtadex.Mobile.MycoImage.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter ().ConvertFromInvariantString ("cloudinfo.png"));	// <MycoImage Source="cloudinfo.png">
				cloudImage.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);	// <MycoImage VerticalOptions="Center">
				cloudImage.SetValue (global::Galtadex.Mobile.MycoView.WidthRequestProperty, 32d);	// <MycoImage WidthRequest="32">
				outerGrid.Children.Add (cloudImage);

				// The info button sits in the fixed 50 column. The 10 right margin leaves 40, and
				// the 32-wide request is centred within that space.
				infoButton.SetValue (global::Galtadex.Mobile.MycoView.MarginProperty, new global::Xamarin.Forms.Thickness (0d, 0d, 10d, 0d));	// <MycoImageButton Margin="0, 0, 10, 0">
				infoButton.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 3);	// <MycoImageButton Grid.Column="3">
				infoButton.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 0);	// <MycoImageButton Grid.Row="0">
				// This rebinds BindingContext to the ListView's BindingContext. As a result, the
				// relative paths used below, ProjectInfoCommand and HasFileAction, resolve against
				// the list's context and not against the row item.
				infoButton.SetBinding (global::Xamarin.Forms.BindableObject.BindingContextProperty, new global::Xamarin.Forms.Binding ("BindingContext", source: FindByName ("ListView")));	// <MycoImageButton BindingContext="{Binding BindingContext, Source={x:Reference ListView}}">
				infoButton.SetBinding (global::Galtadex.Mobile.MycoImageButton.CommandProperty, new global::Xamarin.Forms.Binding ("ProjectInfoCommand"));	// <MycoImageButton Command="{Binding ProjectInfoCommand}">
				// The button's own context is no longer the item, so the parameter is read from
				// projectCell's BindingContext, which is the row item. This way ProjectInfoCommand
				// still receives the project of this particular row.
				infoButton.SetBinding (global::Galtadex.Mobile.MycoImageButton.CommandParameterProperty, new global::Xamarin.Forms.Binding ("BindingContext", source: projectCell));
				infoButton.SetValue (global::Galtadex.Mobile.MycoView.HeightRequestProperty, 48d);
				infoButton.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
				infoButton.SetValue (global::Galtadex.Mobile.MycoImage.ImageHeightProperty, 32d);
				infoButton.SetValue (global::Galtadex.Mobile.MycoImage.ImageWidthProperty, 32d);
				// Visibility is the inverse of HasFileAction through inverseBooleanConverter.
				// Because of the rebound context, this flag is read from the ListView's context,
				// so the same value governs the info button on every row.
				infoButton.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("HasFileAction", converter: (global::Xamarin.Forms.IValueConverter)FindResource ("inverseBooleanConverter")));
				infoButton.SetValue (global::Galtadex.Mobile.MycoImage.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter ().ConvertFromInvariantString ("info_transparent.png"));	// <MycoImageButton Source="info_transparent.png">
				infoButton.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);	// <MycoImageButton VerticalOptions="Center">
				infoButton.SetValue (global::Galtadex.Mobile.MycoView.WidthRequestProperty, 32d);	// <MycoImageButton WidthRequest="32">
				outerGrid.Children.Add (infoButton);

				// The divider fills row 1 across all four columns. With that row fixed at 0.5 and
				// zero row spacing, it draws a thin light-gray line under each row's content.
				divider.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 0);	// <MycoView Grid.Column="0">
				divider.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnSpanProperty, 4);	// <MycoView Grid.Column="0" Grid.ColumnSpan="4">
				divider.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 1);	// <MycoView Grid.Row="1">
				divider.SetValue (global::Galtadex.Mobile.MycoView.BackgroundColorProperty, new global::Xamarin.Forms.Color (0.8, 0.8, 0.8, 1d));	// <MycoView BackgroundColor="0.800000, 0.800000, 0.800000, 1.000000">
				outerGrid.Children.Add (divider);

				// The outer grid is wrapped in a MycoContainer, and that container becomes the
				// cell's view. The method returns the cell, not the container.
				container.SetValue (global::Galtadex.Mobile.MycoContainer.ContentProperty, outerGrid);
				projectCell.View = container;	// <ViewCell.View>
				return projectCell;
			}

			/// <summary>
			/// Resolves a named element by asking each BindableObject in parentValues for its name
			/// scope, in array order. It does not search the scope built inside LoadDataTemplate,
			/// so names such as ListView must come from the surrounding objects.
			/// </summary>
			object FindByName (string name)
			{
				foreach (var value in parentValues) {
					// Entries that are not BindableObjects cannot carry a name scope, so they are
					// skipped.
					var bindable = value as global::Xamarin.Forms.BindableObject;
					if (bindable == null)
						continue;
					var nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope (bindable);
					// A bindable entry with no name scope gives null through the ?. operator, and
					// the search moves on to the next entry. The first non-null match is returned.
					var element = nameScope?.FindByName (name);
					if (element != null)
						return element;
				}
				// Null means no scope in parentValues knew the name. Callers here then build their
				// binding with a null source.
				return null;
			}

			/// <summary>
			/// Looks up a resource key first in the Resources of each VisualElement in
			/// parentValues, in array order, and then in the current Application's Resources. An
			/// entry on any of those elements therefore shadows an application-wide entry with the
			/// same key.
			/// </summary>
			object FindResource (string key)
			{
				foreach (var value in parentValues) {
					var element = value as global::Xamarin.Forms.VisualElement;
					object resource;
					// Entries that are not VisualElements, or whose Resources is null, are skipped
					// without being dereferenced.
					if (element != null && element.Resources != null && element.Resources.TryGetValue (key, out resource))
						return resource;
				}
				// Application.Current can be null. In that case only the element lookups above
				// count.
				var application = global::Xamarin.Forms.Application.Current;
				object applicationResource;
				if (application != null && application.Resources != null && application.Resources.TryGetValue (key, out applicationResource))
					return applicationResource;
				// Null reaches callers here as a null IValueConverter, since casting null to an
				// interface succeeds.
				return null;
			}
		}
	}
}
