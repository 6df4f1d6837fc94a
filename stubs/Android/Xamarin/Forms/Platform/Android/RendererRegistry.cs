// Stand-in for the renderer registration that [assembly: ExportRenderer] does on Android: the app (its
// MainActivity) registers, for an element type, the renderer type that shows it. An element gets the
// renderer registered for its type or the nearest base type. Not an Android API.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.Platform.Android
{
    public static class RendererRegistry
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<Type, Type> _renderers = new Dictionary<Type, Type>();

        public static void Register(Type elementType, Type rendererType)
        {
            if (!typeof(VisualElement).IsAssignableFrom(elementType))
            {
                throw new ArgumentException(elementType + " is not a visual element.", nameof(elementType));
            }
            if (!typeof(IVisualElementRenderer).IsAssignableFrom(rendererType))
            {
                throw new ArgumentException(rendererType + " is not a renderer.", nameof(rendererType));
            }
            lock (_lock)
            {
                _renderers[elementType] = rendererType;
            }
        }

        public static void Register<TElement, TRenderer>()
            where TElement : VisualElement
            where TRenderer : IVisualElementRenderer
        {
            Register(typeof(TElement), typeof(TRenderer));
        }

        /// <summary>
        /// The renderer type registered for the element type or its nearest base type, or null.
        /// </summary>
        internal static Type Find(Type elementType)
        {
            lock (_lock)
            {
                for (var type = elementType; type != null; type = type.BaseType)
                {
                    if (_renderers.TryGetValue(type, out var renderer))
                    {
                        return renderer;
                    }
                }
                return null;
            }
        }
    }
}
