// Stand-in for Android's TypedArray: the values of a view's styleable attributes. The stand-in applies
// no XML attributes or styles to them, so each read gives the default the view passes.
using Android.Graphics;

namespace Android.Content.Res
{
    public sealed class TypedArray : Java.Lang.Object
    {
        internal TypedArray()
        {
        }

        public Color GetColor(int index, Color defValue) => defValue;

        public float GetDimension(int index, float defValue) => defValue;

        public float GetFraction(int index, int @base, int pbase, float defValue) => defValue;

        public int GetInt(int index, int defValue) => defValue;

        public string GetString(int index) => null;

        public void Recycle()
        {
        }
    }
}
