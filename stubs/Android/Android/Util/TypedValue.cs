// Stand-in for Android's TypedValue: a resolved attribute value, and the conversion of dimensions to
// pixels.
namespace Android.Util
{
    public class TypedValue : Java.Lang.Object
    {
        public int ResourceId { get; set; }

        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip:
                    return value * metrics.Density;
                default:
                    return value;
            }
        }
    }

    public enum ComplexUnitType
    {
        Dip = 1,
    }
}
