/*
 * Builds a modal page with a single toolbar item that shows SaveText and runs DoneCommand, both
 * bound to the page itself. When CancelCommand is set, the hardware back button runs it. The three
 * bindable properties hold the state that both paths read, so a view model can bind them from XAML
 * or from code.
 */
using System.Windows.Input;
using TalriZa.Portable;
using Xamarin.Forms;

namespace TalriZa
{
    /// <summary>
    /// Modal page with a save toolbar item that runs DoneCommand; the back button runs CancelCommand.
    /// The item reads SaveText, which defaults to the translated "Save".
    /// </summary>
    public class ModalCancelSavePage : Galtadex.Mobile.FreshBasePage
    {
        public static readonly BindableProperty CancelCommandProperty =
            BindableProperty.Create("CancelCommand", typeof(ICommand), typeof(ModalCancelSavePage));

        public static readonly BindableProperty DoneCommandProperty =
            BindableProperty.Create("DoneCommand", typeof(ICommand), typeof(ModalCancelSavePage));

        /// <summary>
        /// The default is read once, when the static field is created, so it is the Save text of
        /// the culture in use at that moment.
        /// </summary>
        public static readonly BindableProperty SaveTextProperty =
            BindableProperty.Create("SaveText", typeof(string), typeof(ModalCancelSavePage), AppResources.Save);

        public ModalCancelSavePage()
        {
            var saveItem = new ToolbarItem { Priority = 1 };
            // Because the binding source is this, the item follows later changes to SaveText and
            // DoneCommand whatever the page's BindingContext is.
            saveItem.SetBinding(MenuItem.TextProperty, new Binding(nameof(SaveText), source: this));
            saveItem.SetBinding(MenuItem.CommandProperty, new Binding(nameof(DoneCommand), source: this));
            ToolbarItems.Add(saveItem);
        }

        public ICommand CancelCommand
        {
            get
            {
                return (ICommand)GetValue(CancelCommandProperty);
            }
            set
            {
                SetValue(CancelCommandProperty, value);
            }
        }

        public ICommand DoneCommand
        {
            get
            {
                return (ICommand)GetValue(DoneCommandProperty);
            }
            set
            {
                SetValue(DoneCommandProperty, value);
            }
        }

        public string SaveText
        {
            get
            {
                return (string)GetValue(SaveTextProperty);
            }
            set
            {
                SetValue(SaveTextProperty, value);
            }
        }

        /// <summary>
        /// With a cancel command bound, the back press runs it instead of leaving the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (CancelCommand != null)
            {
                CancelCommand.Execute(null);
                // Returning true marks the press as handled, so the page stays open unless the
                // command itself closes it.
                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
