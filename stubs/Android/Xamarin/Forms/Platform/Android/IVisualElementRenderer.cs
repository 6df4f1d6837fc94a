// Stand-in for Xamarin.Forms.Platform.Android's IVisualElementRenderer: the native view that shows a
// Forms element.
using System;
using Android.Views;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        ViewGroup ViewGroup { get; }

        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);

        void UpdateLayout();
    }
}
