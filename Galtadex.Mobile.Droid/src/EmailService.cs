using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;

namespace Galtadex.Mobile.Droid
{
    /// <summary>
    /// Hands an e-mail with files attached to the user's e-mail app (ACTION_SEND_MULTIPLE, through a
    /// chooser), started from the current activity; the user fills in the recipients.
    /// </summary>
    public class EmailService : IEmailService
    {
        /// <summary>
        /// Android always offers the chooser, which lists the apps that send.
        /// </summary>
        public bool CanSend => true;

        public Task<bool> ShowDraft(string subject, IEnumerable<string> attachmentPaths)
        {
            var emailIntent = new Intent(Intent.ActionSendMultiple);
            emailIntent.SetType("text/plain");
            emailIntent.PutExtra(Intent.ExtraEmail, new string[0]);
            emailIntent.PutExtra(Intent.ExtraSubject, subject ?? string.Empty);
            emailIntent.PutExtra(Intent.ExtraText, string.Empty);
            emailIntent.AddAttachments(attachmentPaths.ToArray());

            ActivityResults.Current.StartActivity(Intent.CreateChooser(emailIntent, "Email"));
            return Task.FromResult(true);
        }
    }
}
