// Stand-in for Xamarin.Forms.Platform.Android's Platform: the renderers of elements (made, attached to
// an element, found again), and the screen of a Forms activity: the main page and the modal pages on it
// get their renderers when they are shown and lose them when they go. Like Android's page renderers, it
// sends Appearing to the main page once the activity has resumed, and Disappearing to a main page that
// is replaced; pushed and modal pages get theirs from the app's navigation.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Xamarin.Forms.Platform.Android
{
    public class Platform
    {
        public static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        private readonly Context _context;
        private readonly ViewGroup _root;
        private readonly Dictionary<Page, IVisualElementRenderer> _shown = new Dictionary<Page, IVisualElementRenderer>();
        private Page _page;
        private bool _attached;

        internal Platform(Context context, ViewGroup root)
        {
            _context = context;
            _root = root;
            PopupDialogs.Subscribe(context);
        }

        public static IVisualElementRenderer CreateRenderer(VisualElement element) => CreateRenderer(element, Forms.Context);

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) => bindable.SetValue(RendererProperty, value);

        /// <summary>
        /// Makes the renderer registered for the element (a plain one when none is) and sets its
        /// element.
        /// </summary>
        internal static IVisualElementRenderer CreateRenderer(VisualElement element, Context context)
        {
            var type = RendererRegistry.Find(element.GetType());
            IVisualElementRenderer renderer;
            if (type == null)
            {
                renderer = new DefaultRenderer(context);
            }
            else if (type.GetConstructor(new[] { typeof(Context) }) != null)
            {
                renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
            }
            else
            {
                renderer = (IVisualElementRenderer)Activator.CreateInstance(type);
            }
            renderer.SetElement(element);
            return renderer;
        }

        internal void SetPage(Page page)
        {
            if (page == _page)
            {
                return;
            }
            var old = _page;
            if (old != null)
            {
                Hide(old);
            }
            _page = page;
            if (page != null)
            {
                Show(page);
            }
            if (_attached)
            {
                old?.SendDisappearing();
                page?.SendAppearing();
            }
        }

        /// <summary>
        /// The activity's window is on the screen: the main page appears.
        /// </summary>
        internal void Attach()
        {
            if (!_attached)
            {
                _attached = true;
                _page?.SendAppearing();
            }
        }

        internal void Show(Page page)
        {
            if (_shown.ContainsKey(page))
            {
                return;
            }
            var renderer = GetRenderer(page);
            if (renderer == null)
            {
                renderer = CreateRenderer(page, _context);
                SetRenderer(page, renderer);
            }
            _shown[page] = renderer;
            _root.AddView(renderer.View);
        }

        internal void Hide(Page page)
        {
            if (_shown.TryGetValue(page, out var renderer))
            {
                _shown.Remove(page);
                _root.RemoveView(renderer.View);
                renderer.Dispose();
            }
        }

        internal void Clear()
        {
            foreach (var page in new List<Page>(_shown.Keys))
            {
                Hide(page);
            }
            _page = null;
        }
    }

    /// <summary>
    /// The view a Forms activity shows: the renderers of its main page and modal pages.
    /// </summary>
    internal sealed class PlatformRenderer : ViewGroup
    {
        public PlatformRenderer(Context context) : base(context)
        {
        }
    }
}
