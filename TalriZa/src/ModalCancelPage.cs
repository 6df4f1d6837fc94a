/*
 * A page built on FreshBasePage that exposes a bindable CancelCommand, which callers or bindings
 * can set.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace TalriZa
{
    public class ModalCancelPage : Galtadex.Mobile.FreshBasePage
    {
        public static readonly BindableProperty CancelCommandProperty =
          BindableProperty.Create("CancelCommand", typeof(ICommand), typeof(ModalCancelSavePage));

        public ModalCancelPage()
        {
        }

        public ICommand CancelCommand
        {
            get
            {
                return (ICommand)GetValue(CancelCommandProperty);
            }
            set
            {
                // An unchanged value returns early, so no redundant SetValue call or
                // PropertyChanged notification happens.
                if (Equals(CancelCommand, value))
                    return;

                SetValue(CancelCommandProperty, value);

                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
        }
    }
}
