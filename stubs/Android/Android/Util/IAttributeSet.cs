// Stand-in for Android's IAttributeSet: the XML attributes a view is inflated with.
using System.Collections.Generic;

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    internal sealed class XmlAttributeSet : IAttributeSet
    {
        public XmlAttributeSet(IReadOnlyDictionary<string, string> values)
        {
            Values = values;
        }

        /// <summary>
        /// The attributes by local name, e.g. "id" for android:id.
        /// </summary>
        public IReadOnlyDictionary<string, string> Values { get; }
    }
}
