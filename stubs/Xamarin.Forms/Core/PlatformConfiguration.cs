// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): platform-specifics (values are only stored).
using System;

namespace Xamarin.Forms
{
    public interface IConfigPlatform { }
    public interface IConfigElement<out T> where T : Element { T Element { get; } }
    public interface IPlatformElementConfiguration<out TConsumer, out TElement> : IConfigElement<TElement> where TConsumer : IConfigPlatform where TElement : Element { }
    public interface IElementConfiguration<out TElement> where TElement : Element
    {
        IPlatformElementConfiguration<T, TElement> On<T>() where T : IConfigPlatform;
    }

    internal sealed class PlatformConfigurationRegistry<TElement> where TElement : Element
    {
        readonly TElement _element;
        public PlatformConfigurationRegistry(TElement element) { _element = element; }
        /// <summary>
        /// Each call builds a new wrapper over the same element. Xamarin.Forms caches one
        /// configuration object per platform type, so repeated On&lt;T&gt;() calls return the same
        /// instance there.
        /// </summary>
        public IPlatformElementConfiguration<T, TElement> On<T>() where T : IConfigPlatform => new Config<T>(_element);
        sealed class Config<T> : IPlatformElementConfiguration<T, TElement> where T : IConfigPlatform
        {
            public Config(TElement e) { Element = e; }
            public TElement Element { get; }
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform { }
    public sealed class Android : IConfigPlatform { }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    using FormsPage = Xamarin.Forms.Page;

    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page), false);
        public static bool GetUseSafeArea(BindableObject element) => (bool)element.GetValue(UseSafeAreaProperty);
        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);
        /// <summary>
        /// The flag is only stored on the page. Unlike Xamarin.Forms on iOS, nothing here pads the
        /// page by the safe-area insets.
        /// </summary>
        public static IPlatformElementConfiguration<iOS, FormsPage> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsPage> config, bool value)
        {
            SetUseSafeArea(config.Element, value);
            return config;
        }
        public static bool UsingSafeArea(this IPlatformElementConfiguration<iOS, FormsPage> config) => GetUseSafeArea(config.Element);
    }

    public enum SeparatorStyle { Default, FullWidth }

    public static class ListView
    {
        public static readonly BindableProperty SeparatorStyleProperty = BindableProperty.CreateAttached("SeparatorStyle", typeof(SeparatorStyle), typeof(ListView), SeparatorStyle.Default);
        public static SeparatorStyle GetSeparatorStyle(BindableObject element) => (SeparatorStyle)element.GetValue(SeparatorStyleProperty);
        public static void SetSeparatorStyle(BindableObject element, SeparatorStyle value) => element.SetValue(SeparatorStyleProperty, value);
    }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    public enum ToolbarPlacement { Default, Top, Bottom }

    public static class TabbedPage
    {
        public static readonly BindableProperty ToolbarPlacementProperty = BindableProperty.CreateAttached("ToolbarPlacement", typeof(ToolbarPlacement), typeof(TabbedPage), ToolbarPlacement.Top);
        public static ToolbarPlacement GetToolbarPlacement(BindableObject element) => (ToolbarPlacement)element.GetValue(ToolbarPlacementProperty);
        public static void SetToolbarPlacement(BindableObject element, ToolbarPlacement value) => element.SetValue(ToolbarPlacementProperty, value);
        public static IPlatformElementConfiguration<Android, Xamarin.Forms.TabbedPage> SetToolbarPlacement(this IPlatformElementConfiguration<Android, Xamarin.Forms.TabbedPage> config, ToolbarPlacement value)
        {
            SetToolbarPlacement(config.Element, value);
            return config;
        }
    }
}
