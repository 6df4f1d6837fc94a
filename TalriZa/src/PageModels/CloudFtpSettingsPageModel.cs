using System;
using System.Threading.Tasks;
using Galtadex.Mobile;
using TalriZa.Portable;

namespace TalriZa.PageModels
{
    /// <summary>
    /// Asks for the FTP server the cloud provider signs in to. FtpCloudProvider.Authenticate pushes
    /// this page and waits on the task it passes: Done answers with the entered credentials,
    /// Cancel (or leaving the page any other way) answers null, which the provider takes as a
    /// cancelled sign-in.
    /// </summary>
    public class CloudFtpSettingsPageModel : FreshBasePageModel<CloudFtpSettingsPageModelParameter>
    {
        private TaskCompletionSource<FtpCredentials> _result;
        private FtpCredentials _credentials;
        private string _hostName = "";
        private string _password = "";
        private int? _port;
        private string _userName = "";

        public CloudFtpSettingsPageModel()
        {
        }

        public IRelayCommand CancelCommand => AddAsyncCommand(async () =>
        {
            await CoreMethods.PopPageModel(true);
            _result?.TrySetResult(null);
        }, () => IsProcessingInput);

        /// <summary>
        /// The page is closed before the provider is answered, so the provider connects with the
        /// settings page already gone. A blank port is sent as 0, the FTP client's default port.
        /// </summary>
        public IRelayCommand DoneCommand => AddAsyncCommand(async () =>
        {
            _credentials = new FtpCredentials
            {
                HostName = HostName.Trim(),
                Port = Port ?? 0,
                UserName = UserName ?? "",
                Password = Password ?? ""
            };

            await CoreMethods.PopPageModel(true);
            _result?.TrySetResult(_credentials);
        }, () => IsProcessingInput && !HostNameInvalid);

        public string HostName
        {
            get => _hostName;
            set
            {
                if (string.Equals(_hostName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _hostName = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(HostNameInvalid));
                DoneCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// A host name is the only thing the provider needs to connect.
        /// </summary>
        public bool HostNameInvalid => string.IsNullOrWhiteSpace(HostName);

        public string Password
        {
            get => _password;
            set
            {
                if (string.Equals(_password, value, StringComparison.Ordinal))
                {
                    return;
                }

                _password = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Null while the entry is blank or not a number.
        /// </summary>
        public int? Port
        {
            get => _port;
            set
            {
                if (_port == value)
                {
                    return;
                }

                _port = value;
                RaisePropertyChanged();
            }
        }

        public string Title => AppResources.FTP;

        public string UserName
        {
            get => _userName;
            set
            {
                if (string.Equals(_userName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _userName = value;
                RaisePropertyChanged();
            }
        }

        public override void Init(CloudFtpSettingsPageModelParameter parameter)
        {
            base.Init(parameter);
            _result = parameter.Result;
        }

        /// <summary>
        /// Closing can be reported while Done or Cancel are still popping the page, so it gives the
        /// same answer they do: the credentials once Done has made them, otherwise null. A page
        /// left with the back button thus cancels the sign-in instead of leaving it waiting.
        /// </summary>
        protected override async Task Closed()
        {
            _result?.TrySetResult(_credentials);
            await base.Closed();
        }
    }

    public class CloudFtpSettingsPageModelParameter
    {
        /// <summary>
        /// The task the FTP provider waits on for the credentials, or for null when cancelled.
        /// </summary>
        public CloudFtpSettingsPageModelParameter(TaskCompletionSource<FtpCredentials> result)
        {
            Result = result;
        }

        public TaskCompletionSource<FtpCredentials> Result { get; }
    }
}
