using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Portable.Extensions
{
    /// <summary>
    /// The text of an AppResources key for XAML; Param1, when given, fills the key's placeholder.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public string Param1 { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var text = Text.Translate();
            return Param1 == null ? text : string.Format(text, Param1);
        }
    }

    public static class TranslateExtensions
    {
        /// <summary>
        /// The text of the AppResources key; a key with no text gives the key itself.
        /// </summary>
        public static string Translate(this string key)
        {
            if (key == null)
            {
                return "";
            }
            return AppResources.ResourceManager.GetString(key, AppResources.Culture) ?? key;
        }
    }
}
