// Stand-in for Xamarin.Forms.Platform.Android's VisualElementRenderer: the native view of a Forms
// element. SetElement gives each visual child of the element its renderer (Platform.CreateRenderer, so a
// registered renderer where there is one), as the platform's packager does, then runs OnElementChanged;
// the element's property changes reach OnElementPropertyChanged. Children added later get their
// renderers when added, and removed ones lose them. Of a page container (NavigationPage, TabbedPage)
// only the current page gets one, when it becomes current, as it is shown.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Xamarin.Forms.Platform.Android
{
    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        private readonly List<IVisualElementRenderer> _children = new List<IVisualElementRenderer>();

        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        protected VisualElementRenderer() : this(Forms.Context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public ViewGroup ViewGroup => this;

        public global::Android.Views.View View => this;

        /// <summary>
        /// Null is accepted here and leaves the renderer without an element; Xamarin.Forms'
        /// SetElement throws ArgumentNullException.
        /// </summary>
        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                Unload(oldElement);
            }
            Element = element;
            if (element != null)
            {
                Load(element);
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        /// <summary>
        /// An element of another type fails this cast with InvalidCastException; Xamarin.Forms
        /// throws ArgumentException instead.
        /// </summary>
        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        /// <summary>
        /// Does nothing in this stub; in Xamarin.Forms it lays the native view out to the element's
        /// bounds.
        /// </summary>
        void IVisualElementRenderer.UpdateLayout()
        {
        }

        /// <summary>
        /// Empty here; Xamarin.Forms' version raises the renderer's ElementChanged events.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        /// <summary>
        /// Empty here; Xamarin.Forms' version raises the renderer's ElementPropertyChanged event.
        /// </summary>
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Unload(Element);
                if (Platform.GetRenderer(Element) == this)
                {
                    Platform.SetRenderer(Element, null);
                }
            }
            base.Dispose(disposing);
        }

        private void Load(TElement element)
        {
            element.PropertyChanged += ElementPropertyChanged;
            element.ChildAdded += ElementChildAdded;
            element.ChildRemoved += ElementChildRemoved;
            if (element is IPageContainer<Page> container)
            {
                AddChild(container.CurrentPage);
            }
            else
            {
                foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>().ToList())
                {
                    AddChild(child);
                }
            }
        }

        private void Unload(TElement element)
        {
            element.PropertyChanged -= ElementPropertyChanged;
            element.ChildAdded -= ElementChildAdded;
            element.ChildRemoved -= ElementChildRemoved;
            foreach (var child in _children.ToList())
            {
                RemoveChild(child);
            }
        }

        private void ElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentPage" && Element is IPageContainer<Page> container)
            {
                AddChild(container.CurrentPage);
            }
            OnElementPropertyChanged(sender, e);
        }

        private void ElementChildAdded(object sender, ElementEventArgs e)
        {
            if (!(Element is IPageContainer<Page>) && e.Element is VisualElement child)
            {
                AddChild(child);
            }
        }

        private void ElementChildRemoved(object sender, ElementEventArgs e)
        {
            var renderer = _children.FirstOrDefault(r => r.Element == e.Element);
            if (renderer != null)
            {
                RemoveChild(renderer);
            }
        }

        private void AddChild(VisualElement child)
        {
            if (child == null || _children.Any(r => r.Element == child))
            {
                return;
            }
            var renderer = Platform.GetRenderer(child);
            if (renderer == null)
            {
                renderer = Platform.CreateRenderer(child, Context);
                Platform.SetRenderer(child, renderer);
            }
            _children.Add(renderer);
            AddView(renderer.View);
        }

        private void RemoveChild(IVisualElementRenderer renderer)
        {
            _children.Remove(renderer);
            RemoveView(renderer.View);
            renderer.Dispose();
        }
    }

    /// <summary>
    /// The renderer of an element that has no renderer registered.
    /// </summary>
    internal sealed class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context)
        {
        }
    }
}
