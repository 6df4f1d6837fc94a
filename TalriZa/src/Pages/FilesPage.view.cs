/*
 * Builds the files page in code: overflow menu items, a grid holding the save panel, the grouped
 * file list and an action bar, and over them a floating new button and a selection bar placed in a
 * RelativeLayout. What the page shows and does comes from bindings to the page model's properties
 * and commands by name. The helpers below only build views and share nothing but the two colour
 * fields. As the HasFileAction and HasSelected bindings are arranged, exactly one of the action
 * bar, the new button and the selection bar shows at a time.
 */
using Galtadex.Mobile;
using TalriZa.Converters;
using TalriZa.Portable.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using MultiBinding = Galtadex.Mobile.MultiBinding;

namespace TalriZa.Pages
{
    public partial class FilesPage
    {
        /// <summary>
        /// Orange accent, shared by the action bar background and the new button.
        /// </summary>
        private static readonly Color AccentColor = Helpers.ColorHelper.GaltadexOrange;
        /// <summary>
        /// Drawn as the 1-unit line along the top of the action bar.
        /// </summary>
        private static readonly Color SeparatorColor = Color.FromHex("#CCCCCC");

        /// <summary>
        /// The files of a folder, grouped by kind, with their rows from CreateFileItemCell
        /// (FilesPage.xaml.g.cs); the same look as the batches page: a name to save under while
        /// saving, a bar to finish a copy, move or save, a button for a new file and a bar for
        /// what can be done with the selected files. The list is registered as "ListView" in the
        /// page's name scope, where the rows look for it to reach the page model.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);

            var inverseBooleanConverter = new InverseBooleanConverter();
            var booleanAndConverter = new BooleanAndConverter();

            SetBinding(TitleProperty, new Binding("Title"));

            AddMenuItem("ClearSelection", "ClearSelectionCommand", 1);
            AddMenuItem("Select", "SelectCommand", 2);
            AddMenuItem("SelectAll", "SelectAllCommand", 3);
            var cloudItem = new ToolbarItem { Order = ToolbarItemOrder.Primary, Priority = 0, Text = "Cloud".Translate(), IconImageSource = "cloudinfo.png" };
            cloudItem.SetBinding(MenuItem.CommandProperty, new Binding("CloudInfoCommand"));
            MenuItems.Add(cloudItem);

            var layout = new RelativeLayout();

            var content = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Saving a file here: the name to save it under, and where it goes.
            var saveTo = new StackLayout { Padding = new Thickness(15, 10, 15, 5), Orientation = StackOrientation.Vertical };
            saveTo.SetBinding(IsVisibleProperty, new Binding("IsSaving"));
            var saveToDescription = new MycoLabel { FontSize = 14, TextColor = Color.FromHex("#333333") };
            saveToDescription.SetBinding(Label.TextProperty, new Binding("SaveToDescription"));
            saveTo.Children.Add(saveToDescription);
            var saveToName = new FloatingLabelEntryEx { BarcodeIsFileName = true, Placeholder = "Name".Translate(), PlaceholderColor = Color.FromHex("#AAAAAA") };
            saveToName.SetBinding(FloatingLabelEntry.IsInvalidProperty, new Binding("SaveToFilenameInvalid"));
            saveToName.SetBinding(Entry.TextProperty, new Binding("SaveToFilename"));
            saveTo.Children.Add(saveToName);
            content.Children.Add(saveTo, 0, 0);

            var list = new FoldableListView
            {
                FooterSpacingHeight = 100,
                GroupDisplayBinding = new Binding("Text"),
                ItemTemplate = new DataTemplate(CreateFileItemCell)
            };
            list.SetBinding(FoldableListView.ItemsSourceProperty, new Binding("Files"));
            list.SetBinding(FoldableListView.SelectedItemProperty, new Binding("SelectedFileItem", BindingMode.TwoWay));
            ((INameScope)nameScope).RegisterName("ListView", list);
            content.Children.Add(list, 0, 1);

            content.Children.Add(CreateFileActionBar(), 0, 2);

            layout.Children.Add(content,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            // New: a folder, an imported file or a report (the file popup). Hidden while files are
            // selected or a copy, move or save is under way.
            var newButton = new ActionButton { ButtonColor = AccentColor, HasShadow = true, Source = "plus.png" };
            newButton.SetBinding(ActionButton.CommandProperty, new Binding("NewCommand"));
            foreach (var path in new[] { "HasSelected", "HasFileAction" })
            {
                var hide = new DataTrigger(typeof(ActionButton)) { Binding = new Binding(path), Value = true };
                hide.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
                newButton.Triggers.Add(hide);
            }
            layout.Children.Add(newButton,
                Constraint.RelativeToParent(parent => parent.Width - 100),
                Constraint.RelativeToParent(parent => parent.Height - 100),
                Constraint.Constant(75),
                Constraint.Constant(75));

            var selectionBar = new MycoContainer { TransparentInput = false, Content = CreateSelectionBar() };
            var selectionBarVisible = new MultiBinding { Converter = booleanAndConverter };
            selectionBarVisible.Bindings.Add(new Binding("HasSelected"));
            selectionBarVisible.Bindings.Add(new Binding("HasFileAction", converter: inverseBooleanConverter));
            selectionBar.SetBinding(IsVisibleProperty, selectionBarVisible);
            layout.Children.Add(selectionBar,
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Height - 120),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.Constant(130));

            Content = layout;
        }

        /// <summary>
        /// Adds an overflow (Secondary) toolbar item: text is a translation key, command names a
        /// page-model command, and priority orders it within the overflow menu, here 1 to 3.
        /// </summary>
        private void AddMenuItem(string text, string command, int priority)
        {
            var item = new ToolbarItem { Order = ToolbarItemOrder.Secondary, Priority = priority, Text = text.Translate() };
            item.SetBinding(MenuItem.CommandProperty, new Binding(command));
            MenuItems.Add(item);
        }

        /// <summary>
        /// Cancel, and move, copy or save here, while the page picks a folder for one of them.
        /// </summary>
        private static View CreateFileActionBar()
        {
            // One 1-unit row for the separator over a 50-unit button row, and two equal star
            // columns between 5-unit side gutters.
            var grid = new MycoGrid { BackgroundColor = AccentColor, ColumnSpacing = 0, RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });

            // Spans all four columns of the first row (columns 0 to 4, rows 0 to 1, end
            // exclusive).
            grid.Children.Add(new MycoView { BackgroundColor = SeparatorColor }, 0, 4, 0, 1);
            // Passing null as the visibility path keeps Cancel shown whenever the bar is.
            grid.Children.Add(CreateBarButton("Cancel", "CancelCopyMoveCommand", null), 1, 1);
            // Move, copy and save share the right-hand column; each shows only while its flag is
            // true, so the column holds whichever action is under way.
            grid.Children.Add(CreateBarButton("MoveHere", "MoveHereCommand", "IsMoving"), 2, 1);
            grid.Children.Add(CreateBarButton("CopyHere", "CopyHereCommand", "IsCopying"), 2, 1);
            grid.Children.Add(CreateBarButton("SaveHere", "SaveHereCommand", "IsSaving"), 2, 1);

            var bar = new MycoContainer { Content = grid };
            // The whole bar, Cancel included, is hidden unless HasFileAction is true.
            bar.SetBinding(IsVisibleProperty, new Binding("HasFileAction"));
            return bar;
        }

        /// <summary>
        /// Text is a translation key, command a page-model command path and visible an optional
        /// boolean path; with null no visibility binding is set.
        /// </summary>
        private static View CreateBarButton(string text, string command, string visible)
        {
            var button = new MycoImageButton
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = text.Translate(),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            button.SetBinding(MycoImageButton.CommandProperty, new Binding(command));
            if (visible != null)
            {
                button.SetBinding(IsVisibleProperty, new Binding(visible));
            }
            return button;
        }

        /// <summary>
        /// The number of selected files, delete, and a menu of the rest.
        /// </summary>
        private static View CreateSelectionBar()
        {
            // The white shadowed rounded rectangle and the content share cell 0,0, the shape added
            // first so it is drawn under the content as a card.
            var bar = new MycoGrid { Padding = new Thickness(25) };
            bar.Children.Add(new MycoShapeView { HasShadow = true, Shape = MycoShapes.RoundedRectangle, ShapeColor = Color.White }, 0, 0);

            // The count label takes the remaining width; delete and more size to their captioned
            // 64-unit cells.
            var content = new MycoGrid { Margin = new Thickness(25, 0, 25, 0) };
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var selected = new MycoLabel { FontSize = 16, VerticalTextAlignment = TextAlignment.Center };
            selected.SetBinding(Label.TextProperty, new Binding("SelectedItems"));
            content.Children.Add(selected, 0, 0);

            var delete = new MycoImageButton { Source = "trashorange.png" };
            delete.SetBinding(MycoImageButton.CommandProperty, new Binding("DeleteCommand"));
            content.Children.Add(CreateCaptioned(delete, "Delete"), 1, 0);

            // Priority counts up from 1 in array order, so ClearSelection is 1 and Delete 9; this
            // Delete is bound to the same DeleteCommand as the button beside it.
            var more = new MycoPopupButton { Source = "dotdothires.png" };
            var priority = 1;
            foreach (var (text, command) in new[]
            {
                ("ClearSelection", "ClearSelectionCommand"),
                ("Email", "EmailCommand"),
                ("EmailData", "EmailDataCommand"),
                ("EmailReport", "EmailReportCommand"),
                ("GeneratePDF", "GeneratePDFCommand"),
                ("Copy", "CopyCommand"),
                ("Move", "MoveCommand"),
                ("Rename", "RenameCommand"),
                ("Delete", "DeleteCommand")
            })
            {
                var item = new MycoPopupMenuItem { Text = text.Translate(), Priority = priority++ };
                item.SetBinding(MycoPopupMenuItem.CommandProperty, new Binding(command));
                more.MenuItems.Add(item);
            }
            content.Children.Add(CreateCaptioned(more, "More"), 2, 0);

            bar.Children.Add(content, 0, 0);
            return bar;
        }

        /// <summary>
        /// A 45-unit image button over its small caption, 64 units wide.
        /// </summary>
        private static View CreateCaptioned(MycoImageButton button, string caption)
        {
            // Sets the button to 45 by 45 with a 32-unit image, then puts it over a 14-unit
            // caption row in a 64-unit column, so the wider column leaves room for the 8-point
            // caption to wrap.
            button.HeightRequest = 45;
            button.WidthRequest = 45;
            button.ImageHeight = 32;
            button.ImageWidth = 32;
            button.HorizontalOptions = LayoutOptions.Center;
            button.VerticalOptions = LayoutOptions.Center;

            var grid = new MycoGrid { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(14) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64) });
            grid.Children.Add(button, 0, 0);
            grid.Children.Add(new MycoLabel
            {
                FontSize = 8,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = caption.Translate(),
                VerticalTextAlignment = TextAlignment.Center,
                WordWrap = true
            }, 0, 1);
            return grid;
        }
    }
}
