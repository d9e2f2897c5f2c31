// Stand-in for Xamarin.Forms.Xaml: XAML attributes, markup extensions, OnPlatform/OnIdiom and ConstraintExpression.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// XAML attributes, markup extensions and the OnPlatform, OnIdiom and ConstraintExpression
    /// helpers imitating Xamarin.Forms; extensions get resources, names and types from an internal
    /// IXamlContext service, and LoadFromXaml hands the view to XamlLoader.
    /// </summary>
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "") { FilePath = filePath; }
        public string FilePath { get; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, IXmlLineInfo info = null, Exception inner = null)
            : base(info != null && info.HasLineInfo() ? $"Position {info.LineNumber}:{info.LinePosition}. {message}" : message, inner) { }
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    internal interface IXamlContext
    {
        bool TryFindResource(string key, out object value);
        object FindName(string name);
        Type ResolveType(string qualifiedName);
    }

    internal sealed class DeferException : Exception { public DeferException(string name) : base(name) { } }
    internal sealed class DynamicResourceRef { public string Key; }
    internal sealed class UnsetValue { public static readonly UnsetValue Instance = new UnsetValue(); }

    static class Ctx
    {
        public static IXamlContext Of(IServiceProvider sp) => (IXamlContext)sp.GetService(typeof(IXamlContext));
    }

    [ContentProperty("Key")]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
            => Ctx.Of(serviceProvider).TryFindResource(Key, out var v) ? v : throw new XamlParseException($"StaticResource not found for key {Key}");
    }

    [ContentProperty("Key")]
    public sealed class DynamicResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider) => new DynamicResourceRef { Key = Key };
    }

    [ContentProperty("Path")]
    public sealed class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = ".";
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }
        public string UpdateSourceEventName { get; set; }
        public BindingBase ProvideValue(IServiceProvider serviceProvider)
            => new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source) { TargetNullValue = TargetNullValue, FallbackValue = FallbackValue };
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty("Name")]
    public sealed class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider) => Ctx.Of(serviceProvider).FindName(Name) ?? throw new DeferException(Name);
    }

    [ContentProperty("TypeName")]
    public sealed class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }
        public Type ProvideValue(IServiceProvider serviceProvider) => Ctx.Of(serviceProvider).ResolveType(TypeName);
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty("Member")]
    public sealed class StaticExtension : IMarkupExtension
    {
        public string Member { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            int dot = Member.LastIndexOf('.');
            var t = Ctx.Of(serviceProvider).ResolveType(Member.Substring(0, dot));
            var n = Member.Substring(dot + 1);
            const BindingFlags f = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var fi = t.GetField(n, f);
            if (fi != null) return fi.GetValue(null);
            var pi = t.GetProperty(n, f);
            if (pi != null) return pi.GetValue(null);
            throw new XamlParseException($"No static member {n} on {t}");
        }
    }

    public sealed class NullExtension : IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => null;
    }

    [ContentProperty("Items")]
    public sealed class ArrayExtension : IMarkupExtension<Array>
    {
        public Type Type { get; set; }
        public IList Items { get; } = new List<object>();
        public Array ProvideValue(IServiceProvider serviceProvider)
        {
            var a = Array.CreateInstance(Type ?? typeof(object), Items.Count);
            for (int i = 0; i < Items.Count; i++) a.SetValue(Conv.To(Items[i], Type), i);
            return a;
        }
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    public sealed class OnPlatformExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Android { get; set; }
        public object iOS { get; set; }
        public object UWP { get; set; }
        public object WinPhone { get; set; }
        public object macOS { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Android is chosen on every platform, then Default, unlike Xamarin.Forms, which picks
            // the value for Device.RuntimePlatform.
            var v = Android ?? Default;
            if (v == null) return UnsetValue.Instance;
            return Converter != null ? Converter.Convert(v, typeof(object), ConverterParameter, System.Globalization.CultureInfo.CurrentUICulture) : v;
        }
    }

    public sealed class OnIdiomExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Phone { get; set; }
        public object Tablet { get; set; }
        public object Desktop { get; set; }
        public object TV { get; set; }
        public object Watch { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Phone wins whatever the device, then Default; Xamarin.Forms picks by Device.Idiom
            // instead.
            var v = Phone ?? Default;
            if (v == null) return UnsetValue.Instance;
            return Converter != null ? Converter.Convert(v, typeof(object), ConverterParameter, System.Globalization.CultureInfo.CurrentUICulture) : v;
        }
    }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, XamlLoader.FindXaml(callingType));
            return view;
        }
    }
}

namespace Xamarin.Forms
{
    [ContentProperty("Value")]
    public sealed class On
    {
        public IList<string> Platform { get; set; } = new List<string>();
        public object Value { get; set; }
    }

    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        T _android, _default;
        bool _hasAndroid, _hasDefault;
        public T Android { get => _android; set { _android = value; _hasAndroid = true; } }
        public T iOS { get; set; }
        public T WinPhone { get; set; }
        public T Default { get => _default; set { _default = value; _hasDefault = true; } }
        public IList<On> Platforms { get; } = new List<On>();

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            foreach (var on in onPlatform.Platforms)
                if (on.Platform != null && on.Platform.Any(p => p.Trim() == Device.RuntimePlatform)) return (T)Conv.To(on.Value, typeof(T));
            // After the Platforms list, the Android value is returned on any platform and iOS and
            // WinPhone are never read, while Xamarin.Forms uses each of those only on its own
            // platform.
            if (onPlatform._hasAndroid) return onPlatform._android;
            return onPlatform._hasDefault ? onPlatform._default : default;
        }
    }

    public class OnIdiom<T>
    {
        T _phone, _default;
        bool _hasPhone;
        public T Phone { get => _phone; set { _phone = value; _hasPhone = true; } }
        public T Tablet { get; set; }
        public T Desktop { get; set; }
        public T TV { get; set; }
        public T Watch { get; set; }
        public T Default { get => _default; set => _default = value; }
        /// <summary>
        /// Phone if it was set, else Default, regardless of Device.Idiom, unlike Xamarin.Forms.
        /// </summary>
        public static implicit operator T(OnIdiom<T> onIdiom) => onIdiom._hasPhone ? onIdiom._phone : onIdiom._default;
    }

    public sealed class ConstraintExpression : IMarkupExtension<Constraint>
    {
        public double Constant { get; set; }
        public string ElementName { get; set; }
        public double Factor { get; set; }
        public string Property { get; set; }
        public ConstraintType Type { get; set; }

        public Constraint ProvideValue(IServiceProvider serviceProvider)
        {
            switch (Type)
            {
                case ConstraintType.Constant: return Constraint.Constant(Constant);
                case ConstraintType.RelativeToParent: return Constraint.RelativeToParent(p => Measure(p) * Factor + Constant);
                default:
                    var view = ((IXamlContext)serviceProvider.GetService(typeof(IXamlContext))).FindName(ElementName) as View ?? throw new DeferException(ElementName);
                    return Constraint.RelativeToView(view, (p, v) => Measure(v) * Factor + Constant);
            }
        }

        double Measure(object o) => o == null || Property == null ? 0 : Convert.ToDouble(Reflect.Prop(o.GetType(), Property)?.GetValue(o) ?? 0.0);
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
