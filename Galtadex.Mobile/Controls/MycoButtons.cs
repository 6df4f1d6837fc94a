/*
 * Gives custom images, labels and content views tap behaviour through a static helper that
 * attaches a TapGestureRecognizer, runs an ICommand only when CanExecute allows, and shows popup
 * menus as an action sheet on the view's page. Menu-bearing buttons own a MenuItemList that pushes
 * their binding context into each MycoPopupMenuItem, so bindings on an item's Text or Command
 * resolve against the owner's data. A tap on a popup button or action button builds the visible
 * menu, waits for the chosen text and runs the matching item's command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Galtadex.Mobile
{
    internal static class Tap
    {
        /// <summary>
        /// Makes a view tappable: a tap runs the handler, as the platform reports it through the
        /// view's tap gesture recognizer.
        /// </summary>
        public static void OnTapped(View view, Action handler)
        {
            // Each call adds another recognizer to the view.
            var recognizer = new TapGestureRecognizer();
            recognizer.Tapped += (s, e) => handler();
            view.GestureRecognizers.Add(recognizer);
        }

        public static void Run(ICommand command, object parameter)
        {
            // A null command, or one whose CanExecute returns false for this parameter, is skipped
            // without notice.
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        /// <summary>
        /// Offers the menu items, highest priority first, as an action sheet from the view's page,
        /// and runs the command of the one chosen.
        /// </summary>
        public static async Task ShowMenu(Element view, IEnumerable<MycoPopupMenuItem> items)
        {
            // Hidden items are dropped before sorting; OrderBy is a stable sort, so items with
            // equal Priority keep the order they were added in.
            var menu = items.Where(i => i.IsVisible).OrderBy(i => i.Priority).ToList();
            // An empty or all-hidden menu shows nothing and runs no command.
            if (menu.Count == 0)
            {
                return;
            }
            var page = view;
            // Walks up the Parent links to the nearest enclosing Page, which hosts the action
            // sheet.
            while (page != null && !(page is Page))
            {
                page = page.Parent;
            }
            // Title, cancel and destruction are null, so the sheet lists only the item texts.
            var sheet = new ActionSheetArguments(null, null, null, menu.Select(i => i.Text));
            // The same Xamarin.Forms signal that DisplayActionSheet uses is sent with the page as
            // sender; the answer arrives when sheet.Result is completed.
            MessagingCenter.Send((Page)page, Page.ActionSheetSignalName, sheet);
            var choice = await sheet.Result.Task;
            // The choice is matched by Text, so with duplicate texts the first in sorted order
            // wins; a choice that matches no item, such as a dismissal, runs nothing.
            var chosen = menu.FirstOrDefault(i => i.Text == choice);
            if (chosen != null)
            {
                Run(chosen.Command, chosen.CommandParameter);
            }
        }
    }

    public class MycoImageButton : MycoImage
    {
        /// <summary>
        /// Command and CommandParameter are what the base OnTapped passes to Tap.Run.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MycoImageButton));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MycoImageButton));

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(MycoImageButton));

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(MycoImageButton), Color.Default);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(MycoImageButton), 14d);

        public static readonly BindableProperty FontAttributesProperty =
            BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(MycoImageButton), FontAttributes.None);

        public MycoImageButton()
        {
            // Routes taps to the virtual OnTapped so subclasses can replace the command behaviour.
            Tap.OnTapped(this, OnTapped);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        /// <summary>
        /// MycoPopupButton overrides this without calling it, so its Command does not run on tap.
        /// </summary>
        protected virtual void OnTapped()
        {
            Tap.Run(Command, CommandParameter);
        }
    }

    public class MycoLabelButton : MycoLabel
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MycoLabelButton));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MycoLabelButton));

        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.Create(nameof(LongPressCommand), typeof(ICommand), typeof(MycoLabelButton));

        public static readonly BindableProperty LongPressCommandParameterProperty =
            BindableProperty.Create(nameof(LongPressCommandParameter), typeof(object), typeof(MycoLabelButton));

        public static readonly BindableProperty BackgroundColorToggleProperty =
            BindableProperty.Create(nameof(BackgroundColorToggle), typeof(bool), typeof(MycoLabelButton), false);

        public MycoLabelButton()
        {
            // Clicked handlers run before the command, and they run even when the command is null
            // or cannot execute.
            Tap.OnTapped(this, () =>
            {
                Clicked?.Invoke(this, EventArgs.Empty);
                Tap.Run(Command, CommandParameter);
            });
        }

        public event EventHandler Clicked;

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public ICommand LongPressCommand
        {
            get => (ICommand)GetValue(LongPressCommandProperty);
            set => SetValue(LongPressCommandProperty, value);
        }

        public object LongPressCommandParameter
        {
            get => GetValue(LongPressCommandParameterProperty);
            set => SetValue(LongPressCommandParameterProperty, value);
        }

        public bool BackgroundColorToggle
        {
            get => (bool)GetValue(BackgroundColorToggleProperty);
            set => SetValue(BackgroundColorToggleProperty, value);
        }
    }

    /// <summary>
    /// A picture that a tap selects and unselects while it is checkable.
    /// </summary>
    public class MycoCheckImage : MycoImage
    {
        /// <summary>
        /// The default is false, so taps do nothing until this is set.
        /// </summary>
        public static readonly BindableProperty IsCheckableProperty =
            BindableProperty.Create(nameof(IsCheckable), typeof(bool), typeof(MycoCheckImage), false);

        /// <summary>
        /// TwoWay, so toggling on tap writes back to a bound source.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(MycoCheckImage), false, BindingMode.TwoWay);

        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.Create(nameof(LongPressCommand), typeof(ICommand), typeof(MycoCheckImage));

        public static readonly BindableProperty LongPressCommandParameterProperty =
            BindableProperty.Create(nameof(LongPressCommandParameter), typeof(object), typeof(MycoCheckImage));

        public MycoCheckImage()
        {
            Tap.OnTapped(this, () =>
            {
                if (IsCheckable)
                {
                    // Each tap flips the selection: false becomes true on the first tap and false
                    // again on the second.
                    IsSelected = !IsSelected;
                }
            });
        }

        public bool IsCheckable
        {
            get => (bool)GetValue(IsCheckableProperty);
            set => SetValue(IsCheckableProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public ICommand LongPressCommand
        {
            get => (ICommand)GetValue(LongPressCommandProperty);
            set => SetValue(LongPressCommandProperty, value);
        }

        public object LongPressCommandParameter
        {
            get => GetValue(LongPressCommandParameterProperty);
            set => SetValue(LongPressCommandParameterProperty, value);
        }
    }

    /// <summary>
    /// An Element, so it can take the owner's inherited binding context.
    /// </summary>
    public class MycoPopupMenuItem : Element
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(MycoPopupMenuItem));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MycoPopupMenuItem));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MycoPopupMenuItem));

        /// <summary>
        /// Sort key used by ShowMenu; defaults to 0.
        /// </summary>
        public static readonly BindableProperty PriorityProperty =
            BindableProperty.Create(nameof(Priority), typeof(int), typeof(MycoPopupMenuItem), 0);

        /// <summary>
        /// Items set to false are left out of the menu but stay in MenuItems.
        /// </summary>
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(MycoPopupMenuItem), true);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public int Priority
        {
            get => (int)GetValue(PriorityProperty);
            set => SetValue(PriorityProperty, value);
        }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }
    }

    /// <summary>
    /// Keeps menu items in step with their owner's binding context.
    /// </summary>
    internal class MenuItemList : ObservableCollection<MycoPopupMenuItem>
    {
        private readonly Element _owner;

        public MenuItemList(Element owner)
        {
            _owner = owner;
            // When the owner's context changes, every item already in the list gets the new one.
            owner.BindingContextChanged += (s, e) =>
            {
                foreach (var item in this)
                {
                    BindableObject.SetInheritedBindingContext(item, owner.BindingContext);
                }
            };
        }

        /// <summary>
        /// Collection&lt;T&gt; routes Add and Insert through InsertItem, so each item takes the
        /// owner's current context as it enters.
        /// </summary>
        protected override void InsertItem(int index, MycoPopupMenuItem item)
        {
            // Setting the context as inherited rather than directly leaves an item's own
            // explicitly set BindingContext in place.
            BindableObject.SetInheritedBindingContext(item, _owner.BindingContext);
            base.InsertItem(index, item);
        }
    }

    /// <summary>
    /// A button that offers a menu when tapped.
    /// </summary>
    public class MycoPopupButton : MycoImageButton
    {
        public MycoPopupButton()
        {
            // Built in the constructor with this button as owner, so the list can follow its
            // binding context.
            MenuItems = new MenuItemList(this);
        }

        public IList<MycoPopupMenuItem> MenuItems { get; }

        /// <summary>
        /// async void because the base method returns void; showing the menu replaces the base
        /// command behaviour.
        /// </summary>
        protected override async void OnTapped()
        {
            await Tap.ShowMenu(this, MenuItems);
        }
    }

    /// <summary>
    /// A floating round button: a tap runs its command, or offers its menu when it has one.
    /// </summary>
    public class ActionButton : ContentView
    {
        public static readonly BindableProperty ButtonColorProperty =
            BindableProperty.Create(nameof(ButtonColor), typeof(Color), typeof(ActionButton), Color.Default);

        public static readonly BindableProperty HasShadowProperty =
            BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(ActionButton), true);

        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ActionButton));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ActionButton));

        public static readonly BindableProperty IndicatorTextProperty =
            BindableProperty.Create(nameof(IndicatorText), typeof(string), typeof(ActionButton));

        public ActionButton()
        {
            MenuItems = new MenuItemList(this);
            // The menu takes precedence: when any items are present the command is not run, even
            // if ShowMenu finds none visible and shows nothing.
            Tap.OnTapped(this, async () =>
            {
                if (MenuItems.Count > 0)
                {
                    await Tap.ShowMenu(this, MenuItems);
                }
                else
                {
                    // This path passes null as the command parameter.
                    Tap.Run(Command, null);
                }
            });
        }

        public IList<MycoPopupMenuItem> MenuItems { get; }

        public Color ButtonColor
        {
            get => (Color)GetValue(ButtonColorProperty);
            set => SetValue(ButtonColorProperty, value);
        }

        public bool HasShadow
        {
            get => (bool)GetValue(HasShadowProperty);
            set => SetValue(HasShadowProperty, value);
        }

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public string IndicatorText
        {
            get => (string)GetValue(IndicatorTextProperty);
            set => SetValue(IndicatorTextProperty, value);
        }
    }
}
