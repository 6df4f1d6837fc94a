using Android.Content;

namespace Galtadex.Mobile.Droid
{
    public static class IntentExtensions
    {
        /// <summary>
        /// Attaches files to a message (ACTION_SEND_MULTIPLE): their paths go in the stream extra.
        /// </summary>
        public static void AddAttachments(this Intent intent, string[] paths)
        {
            intent.PutExtra(Intent.ExtraStream, paths);
        }
    }
}
