namespace TalriZa.Pages {
	public partial class ProjectsPage : global::Galtadex.Mobile.FreshBasePage {
		private sealed partial class ProjectCellTemplate {
			internal object[] parentValues;
			internal ProjectsPage root;

			/// <summary>
			/// This builds one project row for the list and returns the ViewCell. The bindings
			/// without an explicit source resolve against the row's project item. The commands
			/// resolve against the ListView's BindingContext.
			/// </summary>
			internal object LoadDataTemplate ()
			{
				var rowdefinition1 = new global::Xamarin.Forms.RowDefinition ();	// <RowDefinition>
				var rowdefinition2 = new global::Xamarin.Forms.RowDefinition ();	// <RowDefinition>
				var columndefinition1 = new global::Xamarin.Forms.ColumnDefinition ();	// <ColumnDefinition>
				var columndefinition2 = new global::Xamarin.Forms.ColumnDefinition ();	// <ColumnDefinition>
				var columndefinition3 = new global::Xamarin.Forms.ColumnDefinition ();	// <ColumnDefinition>
				var columndefinition4 = new global::Xamarin.Forms.ColumnDefinition ();	// <ColumnDefinition>
				var mycocheckimage1 = new global::Galtadex.Mobile.MycoCheckImage ();
				var mycolabelbutton1 = new global::Galtadex.Mobile.MycoLabelButton ();
				var rowdefinition3 = new global::Xamarin.Forms.RowDefinition ();	// <RowDefinition>
				var rowdefinition4 = new global::Xamarin.Forms.RowDefinition ();	// <RowDefinition>
				var rowdefinition5 = new global::Xamarin.Forms.RowDefinition ();	// <RowDefinition>
				var rowdefinition6 = new global::Xamarin.Forms.RowDefinition ();	// <RowDefinition>
				var columndefinition5 = new global::Xamarin.Forms.ColumnDefinition ();	// <ColumnDefinition>
				var columndefinition6 = new global::Xamarin.Forms.ColumnDefinition ();	// <ColumnDefinition>
				var mycolabel1 = new global::Galtadex.Mobile.MycoLabel ();
				var mycolabel2 = new global::Galtadex.Mobile.MycoLabel ();
				var mycolabel3 = new global::Galtadex.Mobile.MycoLabel ();
				var mycolabel4 = new global::Galtadex.Mobile.MycoLabel ();
				var mycolabel5 = new global::Galtadex.Mobile.MycoLabel ();
				var mycolabel6 = new global::Galtadex.Mobile.MycoLabel ();
				var mycolabel7 = new global::Galtadex.Mobile.MycoLabel ();
				// This inner grid holds the title and the three optional header and value lines.
				// It is placed in column 1 of the outer grid.
				var mycogrid1 = new global::Galtadex.Mobile.MycoGrid ();	// <MycoGrid Padding="5, 10, 5, 10">
				var mycoimage1 = new global::Galtadex.Mobile.MycoImage ();	// <MycoImage IsVisible="{Binding CloudSynchronise}">
				var mycoimagebutton1 = new global::Galtadex.Mobile.MycoImageButton ();	// <MycoImageButton BindingContext="{Binding BindingContext, Source={x:Reference ListView}}">
				var mycoview1 = new global::Galtadex.Mobile.MycoView ();
				// This outer grid has four columns (icon, text, cloud marker, info button) and two
				// rows (content, divider).
				var mycogrid2 = new global::Galtadex.Mobile.MycoGrid ();	// <MycoGrid>
				var mycocontainer1 = new global::Galtadex.Mobile.MycoContainer ();
				var viewcell1 = new global::Xamarin.Forms.ViewCell ();	// <ViewCell.View>
				var namescope = new global::Xamarin.Forms.Internals.NameScope ();
				// Every element of the cell shares this one scope. Only the cell itself is
				// registered in it, as "ProjectCell". "ListView" is therefore never found here and
				// has to come from a parent scope.
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (viewcell1, namescope);
				((global::Xamarin.Forms.Internals.INameScope)namescope).RegisterName ("ProjectCell", viewcell1);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (mycocontainer1, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (mycogrid2, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (rowdefinition1, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (rowdefinition2, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (columndefinition1, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (columndefinition2, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (columndefinition3, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (columndefinition4, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (mycocheckimage1, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (mycolabelbutton1, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (mycogrid1, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (rowdefinition3, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (rowdefinition4, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (rowdefinition5, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (rowdefinition6, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (columndefinition5, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (columndefinition6, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (mycolabel1, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (mycolabel2, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (mycolabel3, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (mycolabel4, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (mycolabel5, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (mycolabel6, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (mycolabel7, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (mycoimage1, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (mycoimagebutton1, namescope);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (mycoview1, namescope);

				// Zero spacing lets the columns and the divider row touch. Any spacing would add a
				// gap above the divider and between the icon, text, cloud and info columns.
				mycogrid2.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnSpacingProperty, 0d);	// <MycoGrid ColumnSpacing="0" RowSpacing="0">
				mycogrid2.SetValue (global::Galtadex.Mobile.MycoGrid.RowSpacingProperty, 0d);	// <MycoGrid ColumnSpacing="0" RowSpacing="0">
				rowdefinition1.SetValue (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("Auto"));	// <RowDefinition Height="Auto">
				((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.RowDefinition>)mycogrid2.RowDefinitions).Add (rowdefinition1);
				// This is the divider row, half a unit high. The grey view in row 1, spanning all
				// four columns, fills it to draw the separator line.
				rowdefinition2.SetValue (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("0.5"));	// <RowDefinition Height="0.5">
				((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.RowDefinition>)mycogrid2.RowDefinitions).Add (rowdefinition2);
				// The width 55 fits the icon exactly: a width request of 45 plus left and right
				// margins of 5 each gives 45 + 5 + 5 = 55.
				columndefinition1.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("55"));	// <ColumnDefinition Width="55">
				((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.ColumnDefinition>)mycogrid2.ColumnDefinitions).Add (columndefinition1);
				columndefinition2.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("*"));	// <ColumnDefinition Width="*">
				((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.ColumnDefinition>)mycogrid2.ColumnDefinitions).Add (columndefinition2);
				// This Auto column sizes to the cloud marker. When CloudSynchronise is false the
				// marker is hidden, and the column can collapse.
				columndefinition3.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("Auto"));	// <ColumnDefinition Width="Auto">
				((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.ColumnDefinition>)mycogrid2.ColumnDefinitions).Add (columndefinition3);
				// The width 50 holds the info button: a 32 wide request plus a right margin of 10
				// is 42, which leaves 8 spare.
				columndefinition4.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("50"));	// <ColumnDefinition Width="50">
				((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.ColumnDefinition>)mycogrid2.ColumnDefinitions).Add (columndefinition4);

				// The 10 top and bottom margins plus the 45 height request give this column a
				// minimum of 65 in row 0.
				mycocheckimage1.SetValue (global::Galtadex.Mobile.MycoView.MarginProperty, new global::Xamarin.Forms.Thickness (5d, 10d, 5d, 10d));	// <CheckImage Margin="5, 10, 5, 10">
				mycocheckimage1.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 0);	// <CheckImage Grid.Column="0">
				mycocheckimage1.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 0);	// <CheckImage Grid.Row="0">
				mycocheckimage1.SetValue (global::Galtadex.Mobile.MycoView.HeightRequestProperty, 45d);	// <CheckImage HeightRequest="45">
				// Whether the icon can be checked and whether it shows as selected both come from
				// the row item.
				mycocheckimage1.SetBinding (global::Galtadex.Mobile.MycoCheckImage.IsCheckableProperty, new global::Xamarin.Forms.Binding ("IsCheckable"));
				mycocheckimage1.SetBinding (global::Galtadex.Mobile.MycoCheckImage.IsSelectedProperty, new global::Xamarin.Forms.Binding ("Selected"));
				// Long press on the icon and on the title both use SingleItemSelectCommand from
				// the ListView's BindingContext, with the row item as parameter. The source is
				// taken once, when the template is loaded. If no "ListView" is found, FindByName
				// gives null as the source.
				mycocheckimage1.SetBinding (global::Galtadex.Mobile.MycoCheckImage.LongPressCommandProperty, new global::Xamarin.Forms.Binding ("BindingContext.SingleItemSelectCommand", source: FindByName ("ListView")));
				mycocheckimage1.SetBinding (global::Galtadex.Mobile.MycoCheckImage.LongPressCommandParameterProperty, new global::Xamarin.Forms.Binding ("."));
				mycocheckimage1.SetValue (global::Galtadex.Mobile.MycoCheckImage.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter ().ConvertFromInvariantString ("project.png"));	// <CheckImage Source="project.png">
				mycocheckimage1.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);	// <CheckImage VerticalOptions="Center">
				mycocheckimage1.SetValue (global::Galtadex.Mobile.MycoView.WidthRequestProperty, 45d);	// <CheckImage WidthRequest="45">
				mycogrid2.Children.Add (mycocheckimage1);

				// The label button spans columns 1 and 2, so its tap and long press area covers
				// both the text and the cloud column. The text grid added later sits in column 1
				// above it in drawing order.
				mycolabelbutton1.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 1);	// <LabelButton Grid.Column="1" Grid.ColumnSpan="2">
				mycolabelbutton1.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnSpanProperty, 2);	// <LabelButton Grid.Column="1" Grid.ColumnSpan="2">
				mycolabelbutton1.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 0);	// <LabelButton Grid.Row="0">
				// With the toggle off, the button does not change its background on press.
				mycolabelbutton1.SetValue (global::Galtadex.Mobile.MycoLabelButton.BackgroundColorToggleProperty, false);	// <LabelButton BackgroundColorToggle="false">
				// A tap sends the row item to ProjectItemSelectedCommand on the ListView's
				// BindingContext. A long press on the same control selects instead (next
				// bindings).
				mycolabelbutton1.SetBinding (global::Galtadex.Mobile.MycoLabelButton.CommandProperty, new global::Xamarin.Forms.Binding ("BindingContext.ProjectItemSelectedCommand", source: FindByName ("ListView")));
				mycolabelbutton1.SetBinding (global::Galtadex.Mobile.MycoLabelButton.CommandParameterProperty, new global::Xamarin.Forms.Binding ("."));
				mycolabelbutton1.SetBinding (global::Galtadex.Mobile.MycoLabelButton.LongPressCommandProperty, new global::Xamarin.Forms.Binding ("BindingContext.SingleItemSelectCommand", source: FindByName ("ListView")));
				mycolabelbutton1.SetBinding (global::Galtadex.Mobile.MycoLabelButton.LongPressCommandParameterProperty, new global::Xamarin.Forms.Binding ("."));
				mycogrid2.Children.Add (mycolabelbutton1);

				mycogrid1.SetValue (global::Galtadex.Mobile.MycoGrid.PaddingProperty, new global::Xamarin.Forms.Thickness (5d, 10d, 5d, 10d));	// <MycoGrid Padding="5, 10, 5, 10">
				// The text grid sits only in column 1, so text never runs under the cloud marker
				// in column 2.
				mycogrid1.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 1);	// <MycoGrid Grid.Column="1">
				mycogrid1.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 0);	// <MycoGrid Grid.Row="0">
				mycogrid1.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);	// <MycoGrid VerticalOptions="Center">
				// The title row has a fixed height of 25, so the title keeps its place even when
				// all three detail lines are collapsed.
				rowdefinition3.SetValue (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("25"));	// <RowDefinition Height="25">
				((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.RowDefinition>)mycogrid1.RowDefinitions).Add (rowdefinition3);
				// The detail rows have no fixed height. The converter turns Labels[0].Enabled into
				// a row height, so a disabled line takes up no space. Hiding the labels alone
				// (IsVisible further down) would still leave an empty row.
				rowdefinition4.SetBinding (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.Binding ("Labels[0].Enabled", converter: (global::Xamarin.Forms.IValueConverter)FindResource ("booleanToGridLengthConverter")));
				((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.RowDefinition>)mycogrid1.RowDefinitions).Add (rowdefinition4);
				// Same rule for the second detail line: its height follows Labels[1].Enabled. Row
				// n+1 of this grid always pairs with Labels[n], so adding a line means adding a
				// row, both labels and the matching index here.
				rowdefinition5.SetBinding (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.Binding ("Labels[1].Enabled", converter: (global::Xamarin.Forms.IValueConverter)FindResource ("booleanToGridLengthConverter")));
				((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.RowDefinition>)mycogrid1.RowDefinitions).Add (rowdefinition5);
				// Same rule for the third detail line. Only Labels[0] to Labels[2] are bound, so
				// further entries in Labels are never shown.
				rowdefinition6.SetBinding (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.Binding ("Labels[2].Enabled", converter: (global::Xamarin.Forms.IValueConverter)FindResource ("booleanToGridLengthConverter")));
				((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.RowDefinition>)mycogrid1.RowDefinitions).Add (rowdefinition6);
				columndefinition5.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("*"));	// <ColumnDefinition Width="*">
				((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.ColumnDefinition>)mycogrid1.ColumnDefinitions).Add (columndefinition5);
				columndefinition6.SetValue (global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter ().ConvertFromInvariantString ("*"));	// <ColumnDefinition Width="*">
				((global::System.Collections.Generic.ICollection<global::Xamarin.Forms.ColumnDefinition>)mycogrid1.ColumnDefinitions).Add (columndefinition6);

				// The title spans both inner columns, while the detail lines split into a header
				// on the left and a value on the right.
				mycolabel1.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 0);	// <MycoLabel Grid.Column="0" Grid.ColumnSpan="2">
				mycolabel1.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnSpanProperty, 2);	// <MycoLabel Grid.Column="0" Grid.ColumnSpan="2">
				mycolabel1.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 0);	// <MycoLabel Grid.Row="0">
				mycolabel1.SetValue (global::Galtadex.Mobile.MycoLabel.FontAttributesProperty, global::Xamarin.Forms.FontAttributes.Bold);	// <MycoLabel FontAttributes="Bold">
				mycolabel1.SetValue (global::Galtadex.Mobile.MycoLabel.FontSizeProperty, 16);	// <MycoLabel FontSize="16">
				// The title binds to the row item's Text property directly.
				mycolabel1.SetBinding (global::Galtadex.Mobile.MycoLabel.TextProperty, new global::Xamarin.Forms.Binding ("Text"));
				mycolabel1.SetValue (global::Galtadex.Mobile.MycoLabel.TextColorProperty, new global::Xamarin.Forms.Color (0.2, 0.2, 0.2, 1d));
				mycolabel1.SetValue (global::Galtadex.Mobile.MycoLabel.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);	// <MycoLabel VerticalTextAlignment="Center">
				mycogrid1.Children.Add (mycolabel1);

				mycolabel2.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 0);	// <MycoLabel Grid.Column="0">
				mycolabel2.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 1);	// <MycoLabel Grid.Row="1">
				mycolabel2.SetValue (global::Galtadex.Mobile.MycoLabel.FontSizeProperty, 14);	// <MycoLabel FontSize="14">
				mycolabel2.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel HorizontalOptions="Fill">
				// Visibility and the row height both follow Labels[0].Enabled. Each of them alone
				// is not enough to remove the line cleanly.
				mycolabel2.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("Labels[0].Enabled"));	// <MycoLabel IsVisible="{Binding Labels[0].Enabled}">
				mycolabel2.SetBinding (global::Galtadex.Mobile.MycoLabel.TextProperty, new global::Xamarin.Forms.Binding ("Labels[0].Header"));	// <MycoLabel Text="{Binding Labels[0].Header}">
				mycolabel2.SetValue (global::Galtadex.Mobile.MycoLabel.TextColorProperty, new global::Xamarin.Forms.Color (0.666667, 0.666667, 0.666667, 1d));	// <MycoLabel TextColor="0.666667, 0.666667, 0.666667, 1.000000">
				mycolabel2.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel VerticalOptions="Fill">
				mycolabel2.SetValue (global::Galtadex.Mobile.MycoLabel.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);	// <MycoLabel VerticalTextAlignment="Center">
				mycogrid1.Children.Add (mycolabel2);

				mycolabel3.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 1);	// <MycoLabel Grid.Column="1">
				mycolabel3.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 1);	// <MycoLabel Grid.Row="1">
				mycolabel3.SetValue (global::Galtadex.Mobile.MycoLabel.FontSizeProperty, 14);	// <MycoLabel FontSize="14">
				mycolabel3.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel HorizontalOptions="Fill">
				// Values are right aligned in column 1 while headers are left aligned in column 0,
				// so each header and value sit at opposite ends of the line.
				mycolabel3.SetValue (global::Galtadex.Mobile.MycoLabel.HorizontalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.End);	// <MycoLabel HorizontalTextAlignment="End">
				mycolabel3.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("Labels[0].Enabled"));	// <MycoLabel IsVisible="{Binding Labels[0].Enabled}">
				mycolabel3.SetBinding (global::Galtadex.Mobile.MycoLabel.TextProperty, new global::Xamarin.Forms.Binding ("Labels[0].Value"));	// <MycoLabel Text="{Binding Labels[0].Value}">
				mycolabel3.SetValue (global::Galtadex.Mobile.MycoLabel.TextColorProperty, new global::Xamarin.Forms.Color (0.666667, 0.666667, 0.666667, 1d));	// <MycoLabel TextColor="0.666667, 0.666667, 0.666667, 1.000000">
				mycolabel3.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel VerticalOptions="Fill">
				mycolabel3.SetValue (global::Galtadex.Mobile.MycoLabel.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);	// <MycoLabel VerticalTextAlignment="Center">
				mycogrid1.Children.Add (mycolabel3);

				mycolabel4.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 0);	// <MycoLabel Grid.Column="0">
				mycolabel4.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 2);	// <MycoLabel Grid.Row="2">
				mycolabel4.SetValue (global::Galtadex.Mobile.MycoLabel.FontSizeProperty, 14);	// <MycoLabel FontSize="14">
				mycolabel4.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel HorizontalOptions="Fill">
				mycolabel4.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("Labels[1].Enabled"));	// <MycoLabel IsVisible="{Binding Labels[1].Enabled}">
				mycolabel4.SetBinding (global::Galtadex.Mobile.MycoLabel.TextProperty, new global::Xamarin.Forms.Binding ("Labels[1].Header"));	// <MycoLabel Text="{Binding Labels[1].Header}">
				mycolabel4.SetValue (global::Galtadex.Mobile.MycoLabel.TextColorProperty, new global::Xamarin.Forms.Color (0.666667, 0.666667, 0.666667, 1d));	// <MycoLabel TextColor="0.666667, 0.666667, 0.666667, 1.000000">
				mycolabel4.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel VerticalOptions="Fill">
				mycolabel4.SetValue (global::Galtadex.Mobile.MycoLabel.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);	// <MycoLabel VerticalTextAlignment="Center">
				mycogrid1.Children.Add (mycolabel4);

				mycolabel5.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 1);	// <MycoLabel Grid.Column="1">
				mycolabel5.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 2);	// <MycoLabel Grid.Row="2">
				mycolabel5.SetValue (global::Galtadex.Mobile.MycoLabel.FontSizeProperty, 14);	// <MycoLabel FontSize="14">
				mycolabel5.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel HorizontalOptions="Fill">
				mycolabel5.SetValue (global::Galtadex.Mobile.MycoLabel.HorizontalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.End);	// <MycoLabel HorizontalTextAlignment="End">
				mycolabel5.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("Labels[1].Enabled"));	// <MycoLabel IsVisible="{Binding Labels[1].Enabled}">
				mycolabel5.SetBinding (global::Galtadex.Mobile.MycoLabel.TextProperty, new global::Xamarin.Forms.Binding ("Labels[1].Value"));
				mycolabel5.SetValue (global::Galtadex.Mobile.MycoLabel.TextColorProperty, new global::Xamarin.Forms.Color (0.666667, 0.666667, 0.666667, 1d));	// <MycoLabel TextColor="0.666667, 0.666667, 0.666667, 1.000000">
				mycolabel5.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel VerticalOptions="Fill">
				mycolabel5.SetValue (global::Galtadex.Mobile.MycoLabel.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);	// <MycoLabel VerticalTextAlignment="Center">
				mycogrid1.Children.Add (mycolabel5);

				mycolabel6.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 0);	// <MycoLabel Grid.Column="0">
				mycolabel6.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 3);	// <MycoLabel Grid.Row="3">
				mycolabel6.SetValue (global::Galtadex.Mobile.MycoLabel.FontSizeProperty, 14);	// <MycoLabel FontSize="14">
				mycolabel6.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel HorizontalOptions="Fill">
				mycolabel6.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("Labels[2].Enabled"));	// <MycoLabel IsVisible="{Binding Labels[2].Enabled}">
				mycolabel6.SetBinding (global::Galtadex.Mobile.MycoLabel.TextProperty, new global::Xamarin.Forms.Binding ("Labels[2].Header"));	// <MycoLabel Text="{Binding Labels[2].Header}">
				mycolabel6.SetValue (global::Galtadex.Mobile.MycoLabel.TextColorProperty, new global::Xamarin.Forms.Color (0.666667, 0.666667, 0.666667, 1d));	// <MycoLabel TextColor="0.666667, 0.666667, 0.666667, 1.000000">
				mycolabel6.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel VerticalOptions="Fill">
				mycolabel6.SetValue (global::Galtadex.Mobile.MycoLabel.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);	// <MycoLabel VerticalTextAlignment="Center">
				mycogrid1.Children.Add (mycolabel6);

				mycolabel7.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 1);	// <MycoLabel Grid.Column="1">
				mycolabel7.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 3);	// <MycoLabel Grid.Row="3">
				mycolabel7.SetValue (global::Galtadex.Mobile.MycoLabel.FontSizeProperty, 14);	// <MycoLabel FontSize="14">
				mycolabel7.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel HorizontalOptions="Fill">
				mycolabel7.SetValue (global::Galtadex.Mobile.MycoLabel.HorizontalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.End);	// <MycoLabel HorizontalTextAlignment="End">
				mycolabel7.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("Labels[2].Enabled"));	// <MycoLabel IsVisible="{Binding Labels[2].Enabled}">
				mycolabel7.SetBinding (global::Galtadex.Mobile.MycoLabel.TextProperty, new global::Xamarin.Forms.Binding ("Labels[2].Value"));	// <MycoLabel Text="{Binding Labels[2].Value}">
				mycolabel7.SetValue (global::Galtadex.Mobile.MycoLabel.TextColorProperty, new global::Xamarin.Forms.Color (0.666667, 0.666667, 0.666667, 1d));	// <MycoLabel TextColor="0.666667, 0.666667, 0.666667, 1.000000">
				mycolabel7.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);	// <MycoLabel VerticalOptions="Fill">
				mycolabel7.SetValue (global::Galtadex.Mobile.MycoLabel.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Center);	// <MycoLabel VerticalTextAlignment="Center">
				mycogrid1.Children.Add (mycolabel7);

				mycogrid2.Children.Add (mycogrid1);	// <MycoGrid><MycoGrid Padding="5, 10, 5, 10">

				mycoimage1.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 2);	// <MycoImage Grid.Column="2">
				mycoimage1.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 0);	// <MycoImage Grid.Row="0">
				// The marker asks for a 48 high slot but draws a 32 by 32 image centred in it. The
				// row height is then set by this slot or by the icon, not by the image.
				mycoimage1.SetValue (global::Galtadex.Mobile.MycoView.HeightRequestProperty, 48d);	// <MycoImage HeightRequest="48">
				mycoimage1.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);	// <MycoImage HorizontalOptions="Center">
				mycoimage1.SetValue (global::Galtadex.Mobile.MycoImage.ImageHeightProperty, 32d);	// <MycoImage ImageHeight="32">
				mycoimage1.SetValue (global::Galtadex.Mobile.MycoImage.ImageWidthProperty, 32d);	// <MycoImage ImageWidth="32">
				// The cloud marker shows only while the row's CloudSynchronise is true.
				mycoimage1.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("CloudSynchronise"));	// <MycoImage IsVisible="{Binding CloudSynchronise}">
				mycoimage1.SetValue (global::Galtadex.Mobile.MycoImage.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter ().ConvertFromInvariantString ("cloudinfo.png"));	// <MycoImage Source="cloudinfo.png">
				mycoimage1.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);	// <MycoImage VerticalOptions="Center">
				mycoimage1.SetValue (global::Galtadex.Mobile.MycoView.WidthRequestProperty, 32d);	// <MycoImage WidthRequest="32">
				mycogrid2.Children.Add (mycoimage1);

				// The right margin of 10 keeps the info button away from the row's edge. It is
				// counted in the 50 wide column.
				mycoimagebutton1.SetValue (global::Galtadex.Mobile.MycoView.MarginProperty, new global::Xamarin.Forms.Thickness (0d, 0d, 10d, 0d));	// <MycoImageButton Margin="0, 0, 10, 0">
				mycoimagebutton1.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 3);	// <MycoImageButton Grid.Column="3">
				mycoimagebutton1.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 0);	// <MycoImageButton Grid.Row="0">
				// This rebinds the info button's BindingContext to the list's BindingContext, so
				// its own bindings resolve against the page model, not the row item.
				// ProjectInfoCommand below is looked up on that page model as a result.
				mycoimagebutton1.SetBinding (global::Xamarin.Forms.BindableObject.BindingContextProperty, new global::Xamarin.Forms.Binding ("BindingContext", source: FindByName ("ListView")));	// <MycoImageButton BindingContext="{Binding BindingContext, Source={x:Reference ListView}}">
				mycoimagebutton1.SetBinding (global::Galtadex.Mobile.MycoImageButton.CommandProperty, new global::Xamarin.Forms.Binding ("ProjectInfoCommand"));	// <MycoImageButton Command="{Binding ProjectInfoCommand}">
				// The parameter has to come from the cell's BindingContext, because after the
				// rebinding above, "." on this button would give the page model instead of the
				// project row.
				mycoimagebutton1.SetBinding (global::Galtadex.Mobile.MycoImageButton.CommandParameterProperty, new global::Xamarin.Forms.Binding ("BindingContext", source: viewcell1));
				// The height request of 48 matches the cloud marker's slot, so both sit on the
				// same centre line.
				mycoimagebutton1.SetValue (global::Galtadex.Mobile.MycoView.HeightRequestProperty, 48d);
				mycoimagebutton1.SetValue (global::Galtadex.Mobile.MycoView.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
				mycoimagebutton1.SetValue (global::Galtadex.Mobile.MycoImage.ImageHeightProperty, 32d);
				mycoimagebutton1.SetValue (global::Galtadex.Mobile.MycoImage.ImageWidthProperty, 32d);
				// Because of the rebinding above, HasFileAction is read from the list's
				// BindingContext, not from the row. The inverse converter shows the button only
				// while that value is false.
				mycoimagebutton1.SetBinding (global::Galtadex.Mobile.MycoView.IsVisibleProperty, new global::Xamarin.Forms.Binding ("HasFileAction", converter: (global::Xamarin.Forms.IValueConverter)FindResource ("inverseBooleanConverter")));
				mycoimagebutton1.SetValue (global::Galtadex.Mobile.MycoImage.SourceProperty, new global::Xamarin.Forms.ImageSourceConverter ().ConvertFromInvariantString ("info_transparent.png"));	// <MycoImageButton Source="info_transparent.png">
				mycoimagebutton1.SetValue (global::Galtadex.Mobile.MycoView.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);	// <MycoImageButton VerticalOptions="Center">
				mycoimagebutton1.SetValue (global::Galtadex.Mobile.MycoView.WidthRequestProperty, 32d);	// <MycoImageButton WidthRequest="32">
				mycogrid2.Children.Add (mycoimagebutton1);

				// The divider spans all four columns (ColumnSpan 4), so the line runs the full
				// width of the row, under the icon as well.
				mycoview1.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnProperty, 0);	// <MycoView Grid.Column="0">
				mycoview1.SetValue (global::Galtadex.Mobile.MycoGrid.ColumnSpanProperty, 4);	// <MycoView Grid.Column="0" Grid.ColumnSpan="4">
				mycoview1.SetValue (global::Galtadex.Mobile.MycoGrid.RowProperty, 1);	// <MycoView Grid.Row="1">
				mycoview1.SetValue (global::Galtadex.Mobile.MycoView.BackgroundColorProperty, new global::Xamarin.Forms.Color (0.8, 0.8, 0.8, 1d));	// <MycoView BackgroundColor="0.800000, 0.800000, 0.800000, 1.000000">
				mycogrid2.Children.Add (mycoview1);

				// The whole grid is wrapped in the container, and the container is set as the
				// cell's view. A new set of elements is created on each call, so no element is
				// shared between rows.
				mycocontainer1.SetValue (global::Galtadex.Mobile.MycoContainer.ContentProperty, mycogrid2);
				viewcell1.View = mycocontainer1;	// <ViewCell.View>
				return viewcell1;
			}

			/// <summary>
			/// This walks parentValues in order and asks each bindable's name scope for the name.
			/// The first match wins. Entries that are not BindableObject, or that have no scope,
			/// are skipped. If nothing matches it returns null, and the caller gets no error.
			/// </summary>
			object FindByName (string name)
			{
				foreach (var value in parentValues) {
					var bindable = value as global::Xamarin.Forms.BindableObject;
					if (bindable == null)
						continue;
					var nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope (bindable);
					var element = nameScope?.FindByName (name);
					if (element != null)
						return element;
				}
				return null;
			}

			/// <summary>
			/// This looks in the Resources of each VisualElement in parentValues first, then in the
			/// application's Resources. It returns null if the key is found in neither. The casts
			/// at the converter bindings then pass a null converter.
			/// </summary>
			object FindResource (string key)
			{
				foreach (var value in parentValues) {
					var element = value as global::Xamarin.Forms.VisualElement;
					object resource;
					if (element != null && element.Resources != null && element.Resources.TryGetValue (key, out resource))
						return resource;
				}
				var application = global::Xamarin.Forms.Application.Current;
				object applicationResource;
				if (application != null && application.Resources != null && application.Resources.TryGetValue (key, out applicationResource))
					return applicationResource;
				return null;
			}
		}
	}
}
