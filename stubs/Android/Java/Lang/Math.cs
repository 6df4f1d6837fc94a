// Stand-in for Java.Lang.Math: the overloads the code calls, with Java's results (Round gives the
// nearest int, halves rounding up).
namespace Java.Lang
{
    public static class Math
    {
        public static int Round(float value) => (int)System.Math.Floor(value + 0.5f);

        public static float Abs(float value) => System.Math.Abs(value);

        public static double Floor(double value) => System.Math.Floor(value);

        public static float Max(float a, float b) => System.Math.Max(a, b);

        public static int Max(int a, int b) => System.Math.Max(a, b);

        public static float Min(float a, float b) => System.Math.Min(a, b);

        public static int Min(int a, int b) => System.Math.Min(a, b);
    }
}
