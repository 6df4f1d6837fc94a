/*
 * Provides the base page for page models. It routes back presses to the bound page model first,
 * mirrors the observable MenuItems collection into the page's ToolbarItems, and binds IsBusy to
 * the binding context's ShowBusy. The status bar and soft input settings are only stored in
 * bindable properties here.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Galtadex.Mobile
{
    public enum SoftInputMode
    {
        AdjustResize,
        AdjustPan
    }

    /// <summary>
    /// The page of a page model. The back button goes to the page model first, which may keep the
    /// page; menu items join the toolbar; the page is busy while its page model shows busy.
    /// </summary>
    public class FreshBasePage : ContentPage
    {
        public static readonly BindableProperty IsWhiteStatusBarTextProperty =
            BindableProperty.Create(nameof(IsWhiteStatusBarText), typeof(bool), typeof(FreshBasePage), true);

        public static readonly BindableProperty SoftInputModeProperty =
            BindableProperty.Create(nameof(SoftInputMode), typeof(SoftInputMode), typeof(FreshBasePage), SoftInputMode.AdjustResize);

        public FreshBasePage()
        {
            // The handler is attached before the collection is exposed through MenuItems, so no
            // added item can miss the toolbar.
            var menuItems = new ObservableCollection<ToolbarItem>();
            menuItems.CollectionChanged += OnMenuItemsChanged;
            MenuItems = menuItems;
            // This is a path binding resolved against BindingContext. It takes effect once a page
            // model with ShowBusy becomes the context and finds nothing otherwise.
            this.SetBinding(IsBusyProperty, nameof(FreshBasePageModelBase.ShowBusy));
        }

        public ObservableCollection<ToolbarItem> MenuItems { get; }

        public bool IsWhiteStatusBarText
        {
            get => (bool)GetValue(IsWhiteStatusBarTextProperty);
            set => SetValue(IsWhiteStatusBarTextProperty, value);
        }

        public SoftInputMode SoftInputMode
        {
            get => (SoftInputMode)GetValue(SoftInputModeProperty);
            set => SetValue(SoftInputModeProperty, value);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is FreshBasePageModelBase pageModel)
            {
                var args = new FreshBackButtonPressedEventArgs();
                pageModel.SendBackButtonPressed(this, args);
                // The press is consumed when the page model set Handled or its CoreMethods report
                // CanBack as false. A null CoreMethods yields null, which is not false, so the
                // press falls through to the base handling, as it also does when the context is
                // not a page model.
                if (args.Handled || pageModel.CoreMethods?.CanBack == false)
                {
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }

        private void OnMenuItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removal runs before addition, so a Replace event, which carries both lists, swaps
            // the old toolbar item for the new one.
            if (e.OldItems != null)
            {
                foreach (ToolbarItem item in e.OldItems)
                {
                    ToolbarItems.Remove(item);
                }
            }
            if (e.NewItems != null)
            {
                foreach (ToolbarItem item in e.NewItems)
                {
                    ToolbarItems.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// A page shown over the others, as a modal page since no popup package is at hand.
    /// </summary>
    public class FreshBasePopupPage : FreshBasePage
    {
        public static readonly BindableProperty IsCloseOnBackgroundClickProperty =
            BindableProperty.Create(nameof(IsCloseOnBackgroundClick), typeof(bool), typeof(FreshBasePopupPage), true);

        public bool IsCloseOnBackgroundClick
        {
            get => (bool)GetValue(IsCloseOnBackgroundClickProperty);
            set => SetValue(IsCloseOnBackgroundClickProperty, value);
        }
    }
}
