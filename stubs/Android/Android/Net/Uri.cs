// Stand-in for Android.Net.Uri: an address (a web page, the app's own redirect, a content URI that a
// content provider serves), kept as the text it was made from.
using Android.OS;

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, IParcelable
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        /// <summary>
        /// The part before the first colon ("https", "content", the app's scheme), or null.
        /// </summary>
        internal string Scheme
        {
            get
            {
                var colon = _text.IndexOf(':');
                return colon > 0 ? _text.Substring(0, colon) : null;
            }
        }

        /// <summary>
        /// The path, without the query: "/oauth" of "com.galtadex.talriza:/oauth?code=1".
        /// </summary>
        internal string Path
        {
            get
            {
                var rest = _text.Substring(_text.IndexOf(':') + 1);
                if (rest.StartsWith("//"))
                {
                    var slash = rest.IndexOf('/', 2);
                    rest = slash < 0 ? "" : rest.Substring(slash);
                }
                var end = rest.IndexOfAny(new[] { '?', '#' });
                return end < 0 ? rest : rest.Substring(0, end);
            }
        }

        public override bool Equals(object obj) => obj is Uri other && other._text == _text;

        public override int GetHashCode() => _text.GetHashCode();

        public override string ToString() => _text;
    }
}
