/*
 * A page with a single translated Done toolbar button whose command is bound to the page's own
 * DoneCommand property.
 */
using System.Windows.Input;
using TalriZa.Portable.Extensions;
using Xamarin.Forms;

namespace TalriZa
{
    public class ModalDonePage : Galtadex.Mobile.FreshBasePage
    {
        public static readonly BindableProperty DoneCommandProperty =
          BindableProperty.Create("DoneCommand", typeof(ICommand), typeof(ModalCancelSavePage));

        public ModalDonePage()
        {
            // The label is set once, from the translated string, when the page is constructed.
            var doneItem = new ToolbarItem { Priority = 1, Text = "Done".Translate() };
            // Using the page as the binding source keeps the button's command in step with
            // DoneCommand whenever that property is set.
            doneItem.SetBinding(MenuItem.CommandProperty, new Binding(nameof(DoneCommand), source: this));
            ToolbarItems.Add(doneItem);
        }

        public ICommand DoneCommand
        {
            get
            {
                return (ICommand)GetValue(DoneCommandProperty);
            }
            set
            {
                if (Equals(DoneCommand, value))
                    return;

                SetValue(DoneCommandProperty, value);

                OnPropertyChanged(nameof(DoneCommand));
            }
        }

    }
}
