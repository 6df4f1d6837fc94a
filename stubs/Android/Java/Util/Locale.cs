// Stand-in for Java.Util.Locale: the device's locale is the culture the process runs in (from LANG),
// English when that is the invariant culture.
using System.Globalization;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        private Locale(string language, string country)
        {
            Language = language;
            Country = country;
        }

        public static Locale Default
        {
            get
            {
                var culture = CultureInfo.CurrentCulture;
                if (string.IsNullOrEmpty(culture.Name))
                {
                    return new Locale("en", "");
                }
                var parts = culture.Name.Split('-');
                var country = "";
                // The region is the last part that is two letters or three digits, as in sr-Latn-RS.
                for (var i = parts.Length - 1; i > 0; i--)
                {
                    if (parts[i].Length == 2 || (parts[i].Length == 3 && char.IsDigit(parts[i][0])))
                    {
                        country = parts[i].ToUpperInvariant();
                        break;
                    }
                }
                return new Locale(parts[0].ToLowerInvariant(), country);
            }
        }

        public string Language { get; }

        public string Country { get; }

        /// <summary>
        /// Java's form: language and country joined by an underscore, as in en_US.
        /// </summary>
        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }
}
