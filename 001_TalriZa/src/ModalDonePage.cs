using System.Windows.Input;
using Xamarin.Forms;

namespace TalriZa
{
    /// <summary>
    /// Modal page whose "done" action is whatever command is bound to DoneCommand.
    /// </summary>
    public class ModalDonePage : Galtadex.Mobile.FreshBasePage
    {
        public static readonly BindableProperty DoneCommandProperty =
          BindableProperty.Create("DoneCommand", typeof(ICommand), typeof(ModalCancelSavePage));

        public ModalDonePage()
        {
        }

        public ICommand DoneCommand
        {
            get
            {
                return (ICommand)GetValue(DoneCommandProperty);
            }
            set
            {
                // Skipping an equal value means no property-changed notification is raised when
                // nothing changed.
                if (Equals(DoneCommand, value))
                    return;

                SetValue(DoneCommandProperty, value);

                OnPropertyChanged(nameof(DoneCommand));
            }
        }

    }
}
