// Stand-in for Xamarin.Forms.Platform.Android's ContextExtensions: Forms units (density-independent
// pixels) to the screen's pixels and back.
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public static class ContextExtensions
    {
        public static double FromPixels(this Context self, double pixels) => pixels / self.Resources.DisplayMetrics.Density;

        public static float ToPixels(this Context self, double dp) => (float)(dp * self.Resources.DisplayMetrics.Density);
    }
}
