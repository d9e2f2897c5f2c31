// Stand-in for Xamarin.Forms' renderer registrar: which renderer an element gets.
//
// Device API (all on the main thread):
//   RendererRegistry.Register(Assembly headAssembly)
//     Reads the assembly's [assembly: ExportRenderer(typeof(Element), typeof(Renderer))] attributes. Forms.Init already
//     registers the activity's assembly; registering again is harmless.
//   IVisualElementRenderer RendererRegistry.Attach(VisualElement element, Context context)
//     If the element already has a renderer, returns it. Else, if its type or nearest base type has an exported renderer,
//     creates it with its (Context) constructor and calls SetElement(element): the renderer gets
//     OnElementChanged(old: null, new: element), then OnElementPropertyChanged for each change of the element.
//     Returns null when nothing is exported for the element.
// Platform.CreateRendererWithContext/CreateRenderer also fall back to the built-in renderers (Label, Button, ListView, pages).
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public static class RendererRegistry
    {
        static readonly Dictionary<Type, Type> exported = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, Type> builtIn = new Dictionary<Type, Type>
        {
            [typeof(Label)] = typeof(FastRenderers.LabelRenderer),
            [typeof(Button)] = typeof(ButtonRenderer),
            [typeof(ListView)] = typeof(ListViewRenderer),
            [typeof(Page)] = typeof(PageRenderer),
            [typeof(NavigationPage)] = typeof(AppCompat.NavigationPageRenderer),
            [typeof(TabbedPage)] = typeof(AppCompat.TabbedPageRenderer),
        };

        public static void Register(Assembly headAssembly)
        {
            lock (exported)
                foreach (var a in headAssembly.GetCustomAttributes<ExportRendererAttribute>())
                    exported[a.Handler] = a.Target;
        }

        public static IVisualElementRenderer Attach(VisualElement element, Context context)
        {
            var renderer = Platform.GetRenderer(element);
            if (renderer != null) return renderer;
            var type = Find(element.GetType(), false);
            if (type == null) return null;
            renderer = Create(type, context);
            renderer.SetElement(element);
            return renderer;
        }

        internal static Type Find(Type elementType, bool withBuiltIn)
        {
            lock (exported)
                for (var t = elementType; t != null; t = t.BaseType)
                {
                    if (exported.TryGetValue(t, out var r)) return r;
                    if (withBuiltIn && builtIn.TryGetValue(t, out r)) return r;
                }
            return withBuiltIn ? typeof(DefaultRenderer) : null;
        }

        internal static IVisualElementRenderer Create(Type rendererType, Context context)
            => (IVisualElementRenderer)Activator.CreateInstance(rendererType, context);
    }
}
