/*
 * A modal page with two toolbar buttons whose icons and commands come from bindable properties on
 * the page itself, and whose back button is routed to a cancel command. The constructor binds each
 * toolbar item to the page's own properties, so setting OptionOneIcon or OptionTwoCommand updates
 * the matching button. The visibility flags use property-changed callbacks to add a button to, or
 * remove it from, ToolbarItems rather than hiding it. A back press runs CancelCommand when one is
 * set and otherwise falls back to the default back handling.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace TalriZa
{
    public class ModalCancelTwoOptionPage : Galtadex.Mobile.FreshBasePage
    {
        /// <summary>
        /// Kept as fields so the same items can be removed and re-added when visibility changes;
        /// both live for the page's whole lifetime.
        /// </summary>
        private ToolbarItem _optionOne;
        private ToolbarItem _optionTwo;

        public static readonly BindableProperty CancelCommandProperty =
            BindableProperty.Create("CancelCommand", typeof(ICommand), typeof(ModalCancelTwoOptionPage));

        public static readonly BindableProperty OptionOneCommandProperty =
            BindableProperty.Create("OptionOneCommand", typeof(ICommand), typeof(ModalCancelTwoOptionPage));

        public static readonly BindableProperty OptionTwoCommandProperty =
            BindableProperty.Create("OptionTwoCommand", typeof(ICommand), typeof(ModalCancelTwoOptionPage));

        /// <summary>
        /// The true default matches the constructor, which adds both items. Bindable properties
        /// call the callback only when the stored value actually changes, so setting true again
        /// does nothing.
        /// </summary>
        public static readonly BindableProperty OptionOneVisibleProperty =
            BindableProperty.Create(
            "OptionOneVisible",
            typeof(bool),
            typeof(ModalCancelTwoOptionPage),
            defaultValue: true,
            propertyChanged: (bindable, oldValue, newValue) => ((ModalCancelTwoOptionPage)bindable).UpdateOptionOneVisiblity((bool)newValue));

        public static readonly BindableProperty OptionTwoVisibleProperty =
            BindableProperty.Create(
            "OptionTwoVisible",
            typeof(bool),
            typeof(ModalCancelTwoOptionPage),
            defaultValue: true,
            propertyChanged: (bindable, oldValue, newValue) => ((ModalCancelTwoOptionPage)bindable).UpdateOptionTwoVisiblity((bool)newValue));

        public static readonly BindableProperty OptionOneIconProperty =
            BindableProperty.Create(
            "OptionOneIcon",
            typeof(ImageSource),
            typeof(ModalCancelTwoOptionPage));

        public static readonly BindableProperty OptionTwoIconProperty =
            BindableProperty.Create(
            "OptionTwoIcon",
            typeof(ImageSource),
            typeof(ModalCancelTwoOptionPage));

        public ModalCancelTwoOptionPage()
        {
            // Each binding uses the page itself as its source, so the items follow the page's
            // bindable properties whatever the page's BindingContext is.
            _optionOne = new ToolbarItem { Priority = 1 };
            _optionOne.SetBinding(MenuItem.IconProperty, new Binding(nameof(OptionOneIcon), source: this));
            _optionOne.SetBinding(MenuItem.CommandProperty, new Binding(nameof(OptionOneCommand), source: this));

            _optionTwo = new ToolbarItem { Priority = 1 };
            _optionTwo.SetBinding(MenuItem.IconProperty, new Binding(nameof(OptionTwoIcon), source: this));
            _optionTwo.SetBinding(MenuItem.CommandProperty, new Binding(nameof(OptionTwoCommand), source: this));

            // Both items start in the toolbar, matching the true default of both visibility
            // properties.
            ToolbarItems.Add(_optionOne);
            ToolbarItems.Add(_optionTwo);
        }

        /// <summary>
        /// Hiding removes the item. Showing adds it back only if it is missing, so repeated calls
        /// cannot duplicate it. Re-adding appends it at the end, so hiding option one and showing
        /// it again changes the order from one, two to two, one.
        /// </summary>
        private void UpdateOptionOneVisiblity(bool value)
        {
            if(!value)
            {
                ToolbarItems.Remove(_optionOne);
            }
            else
            {
                if(!ToolbarItems.Contains(_optionOne))
                    ToolbarItems.Add(_optionOne);
            }
        }

        /// <summary>
        /// Follows the same rules as option one, applied to the second item.
        /// </summary>
        private void UpdateOptionTwoVisiblity(bool value)
        {
            if (!value)
            {
                ToolbarItems.Remove(_optionTwo);
            }
            else
            {
                if (!ToolbarItems.Contains(_optionTwo))
                    ToolbarItems.Add(_optionTwo);
            }
        }

        /// <summary>
        /// Like every command and icon wrapper on this page, an equal value returns before SetValue
        /// and raises no notification.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return (ICommand)GetValue(CancelCommandProperty);
            }
            set
            {
                if (Equals(CancelCommand, value))
                    return;

                SetValue(CancelCommandProperty, value);

                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        public bool OptionOneVisible
        {
            get
            {
                return (bool)GetValue(OptionOneVisibleProperty);
            }
            set
            {
                // Returns early when the value is unchanged. Otherwise SetValue fires the
                // visibility callback, which adds or removes the toolbar item.
                if (OptionOneVisible == value)
                    return;

                SetValue(OptionOneVisibleProperty, value);

                OnPropertyChanged(nameof(OptionOneVisible));
            }
        }

        public bool OptionTwoVisible
        {
            get
            {
                return (bool)GetValue(OptionTwoVisibleProperty);
            }
            set
            {
                if (OptionTwoVisible == value)
                    return;

                SetValue(OptionTwoVisibleProperty, value);

                OnPropertyChanged(nameof(OptionTwoVisible));
            }
        }

        public ICommand OptionOneCommand
        {
            get
            {
                return (ICommand)GetValue(OptionOneCommandProperty);
            }
            set
            {
                if (Equals(OptionOneCommand, value))
                    return;

                SetValue(OptionOneCommandProperty, value);

                OnPropertyChanged(nameof(OptionOneCommand));
            }
        }

        public ICommand OptionTwoCommand
        {
            get
            {
                return (ICommand)GetValue(OptionTwoCommandProperty);
            }
            set
            {
                if (Equals(OptionTwoCommand, value))
                    return;

                SetValue(OptionTwoCommandProperty, value);

                OnPropertyChanged(nameof(OptionTwoCommand));
            }
        }

        public ImageSource OptionOneIcon
        {
            get
            {
                return (ImageSource)GetValue(OptionOneIconProperty);
            }
            set
            {
                if (Equals(OptionOneIcon, value))
                    return;

                SetValue(OptionOneIconProperty, value);

                OnPropertyChanged(nameof(OptionOneIcon));
            }
        }

        public ImageSource OptionTwoIcon
        {
            get
            {
                return (ImageSource)GetValue(OptionTwoIconProperty);
            }
            set
            {
                if (Equals(OptionTwoIcon, value))
                    return;

                SetValue(OptionTwoIconProperty, value);

                OnPropertyChanged(nameof(OptionTwoIcon));
            }
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the press is handled, so the page stays open and
        /// CancelCommand, called with a null parameter, decides what happens. Without a command the
        /// default back behaviour runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (CancelCommand != null)
            {
                CancelCommand.Execute(null);
                return true;
            }

            return false;
        }
    }
}
