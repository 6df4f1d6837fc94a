using System;
using System.Threading.Tasks;
using Galtadex.Mobile;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Takes the text of one new note for a project message. MessageDetailsPageModel opens it and
    /// waits on the task it passes: Done answers with the text, Cancel (or leaving the page any
    /// other way) answers null.
    /// </summary>
    public class MessageItemPageModel : FreshBasePageModel<MessageItemPageModelParameter>
    {
        private string _answer;
        private TaskCompletionSource<string> _result;
        private string _text = "";

        public MessageItemPageModel()
        {
        }

        public IRelayCommand CancelCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopPageModel(true);
            _result?.TrySetResult(null);
        }, () => IsProcessingInput);

        /// <summary>
        /// A note that is empty or only white space is not added.
        /// </summary>
        public IRelayCommand DoneCommand => AddAsyncCommand(async () =>
        {
            _answer = Text;
            await CoreMethods.PopPageModel(true);
            _result?.TrySetResult(_answer);
        }, () => IsProcessingInput && !string.IsNullOrWhiteSpace(Text));

        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal))
                {
                    return;
                }

                _text = value;
                RaisePropertyChanged();
                DoneCommand.RaiseCanExecuteChanged();
            }
        }

        public override void Init(MessageItemPageModelParameter parameter)
        {
            base.Init(parameter);
            _result = parameter.Result;
        }

        /// <summary>
        /// Closing can be reported while Done or Cancel are still popping the page, so it gives the
        /// same answer they do: the text once Done has taken it, otherwise null.
        /// </summary>
        protected override async Task Closed()
        {
            _result?.TrySetResult(_answer);
            await base.Closed();
        }
    }

    public class MessageItemPageModelParameter
    {
        /// <summary>
        /// The task the message page waits on for the note's text, or for null when cancelled.
        /// </summary>
        public MessageItemPageModelParameter(TaskCompletionSource<string> result)
        {
            Result = result;
        }

        public TaskCompletionSource<string> Result { get; }
    }
}
