// Stand-in for Xamarin.Forms.Platform.Android's ViewRenderer: a renderer whose element is shown by a
// native control.
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        protected ViewRenderer()
        {
        }

        public TNativeView Control { get; private set; }

        /// <summary>
        /// Only swaps the child; Xamarin.Forms also applies enabled state and focus tracking.
        /// </summary>
        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null && Control != control)
            {
                RemoveView(Control);
            }
            Control = control;
            if (control.ParentView != this)
            {
                AddView(control);
            }
        }
    }
}
