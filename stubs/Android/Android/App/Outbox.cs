// Stand-in for the device's e-mail app: a message sent to it lands in the folder outbox/ of the data
// folder, one folder per message holding message.txt (To, Subject, the text) and the attachments.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Android.Content;

namespace Android.App
{
    internal static class Outbox
    {
        public static void Send(Intent intent)
        {
            var folder = StandIn.DataPath("outbox", DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture));
            var to = intent.GetStringArrayExtra(Intent.ExtraEmail) ?? new string[0];
            var subject = intent.GetStringExtra(Intent.ExtraSubject) ?? "";
            var message = new StringBuilder();
            message.AppendLine("To: " + string.Join(", ", to));
            message.AppendLine("Subject: " + subject);
            message.AppendLine();
            message.AppendLine(intent.GetStringExtra(Intent.ExtraText) ?? "");
            File.WriteAllText(Path.Combine(folder, "message.txt"), message.ToString());
            var attachments = intent.GetStringArrayExtra(Intent.ExtraStream)
                ?? (intent.GetStringExtra(Intent.ExtraStream) is string one ? new[] { one } : new string[0]);
            foreach (var attachment in attachments)
            {
                File.Copy(attachment, Path.Combine(folder, Path.GetFileName(attachment)), true);
            }
            StandIn.Screen.WriteLine("[e-mail] \"" + subject + "\" to " + string.Join(", ", to) + " with "
                + attachments.Length + " attachment(s), in " + folder);
        }
    }
}
