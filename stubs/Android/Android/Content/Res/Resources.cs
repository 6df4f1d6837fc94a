// Stand-in for Android's Resources: the screen's metrics and the colours of the resource table
// (values/ files of Android's and the app's resources).
using System.Globalization;
using Android.Graphics;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        private Resources()
        {
        }

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public Color GetColor(int id)
        {
            var entry = ResourceTable.Find(id);
            var value = entry == null ? null : ResourceTable.GetValue(entry);
            if (value == null)
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x", CultureInfo.InvariantCulture));
            }
            return Color.ParseColor(value);
        }

        /// <summary>
        /// The stand-in's themes define no attributes, so ResolveAttribute finds none.
        /// </summary>
        public class Theme : Java.Lang.Object
        {
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs) => false;
        }

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}
