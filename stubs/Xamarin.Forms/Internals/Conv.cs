// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): value conversion (type converters) and reflection helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Internals
{
    internal static class Conv
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static object Default(Type t) => t != null && t.IsValueType && Nullable.GetUnderlyingType(t) == null ? Activator.CreateInstance(t) : null;

        public static object To(object v, Type t)
        {
            if (TryTo(v, t, out var r)) return r;
            throw new InvalidCastException($"Cannot convert '{v}' to {t}");
        }

        public static bool TryTo(object v, Type t, out object r)
        {
            r = v;
            if (t == null || t == typeof(object)) return true;
            if (v == null) { r = Default(t); return true; }
            if (t.IsInstanceOfType(v)) return true;
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (u.IsInstanceOfType(v)) return true;
            try
            {
                if (v is string s) { r = FromString(s, u); return r != null || !u.IsValueType; }
                if (u == typeof(string)) { r = Convert.ToString(v, CultureInfo.CurrentCulture); return true; }
                if (u.IsEnum) { r = Enum.ToObject(u, v); return true; }
                var op = Implicit(u, v.GetType());
                if (op != null) { r = op.Invoke(null, new[] { v }); return true; }
                if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(u)) { r = Convert.ChangeType(v, u, Inv); return true; }
            }
            catch (Exception) { }
            r = null;
            return false;
        }

        static MethodInfo Implicit(Type to, Type from)
        {
            foreach (var t in new[] { to, from })
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == to)
                    {
                        var ps = m.GetParameters();
                        if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(from)) return m;
                    }
            return null;
        }

        public static object FromString(string s, Type t)
        {
            if (t == typeof(string) || t == typeof(object)) return s;
            var st = s.Trim();
            if (t.IsEnum) return Enum.Parse(t, st.Replace('|', ','), true);
            if (t == typeof(bool)) return bool.Parse(st);
            if (t == typeof(double) || t == typeof(float) || t == typeof(decimal))
            {
                if (double.TryParse(st, NumberStyles.Float, Inv, out var d)) return Convert.ChangeType(d, t, Inv);
                if (Enum.TryParse<NamedSize>(st, true, out var ns)) return Convert.ChangeType(Device.GetNamedSize(ns, typeof(Label)), t, Inv);
                throw new FormatException(s);
            }
            if (t.IsPrimitive) return Convert.ChangeType(st, t, Inv);
            if (t == typeof(Color)) return Color.Parse(st);
            if (t == typeof(Thickness)) return Thickness.Parse(st);
            if (t == typeof(LayoutOptions)) return LayoutOptions.Parse(st);
            if (t == typeof(GridLength)) return GridLength.Parse(st);
            if (t == typeof(Rectangle)) return Rectangle.Parse(st);
            if (t == typeof(Point)) { var p = Nums(st); return new Point(p[0], p[1]); }
            if (t == typeof(Size)) { var p = Nums(st); return new Size(p[0], p[1]); }
            if (t == typeof(Keyboard)) return Keyboard.Parse(st);
            if (t == typeof(Font)) return Font.Parse(st);
            if (t == typeof(RowDefinitionCollection)) { var c = new RowDefinitionCollection(); foreach (var x in st.Split(',')) c.Add(new RowDefinition { Height = GridLength.Parse(x) }); return c; }
            if (t == typeof(ColumnDefinitionCollection)) { var c = new ColumnDefinitionCollection(); foreach (var x in st.Split(',')) c.Add(new ColumnDefinition { Width = GridLength.Parse(x) }); return c; }
            if (t == typeof(ImageSource) || t == typeof(FileImageSource) || t == typeof(UriImageSource)) return ImageSource.FromString(st);
            if (t == typeof(WebViewSource) || t == typeof(UrlWebViewSource)) return new UrlWebViewSource { Url = st };
            if (t == typeof(Uri)) return new Uri(st, UriKind.RelativeOrAbsolute);
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(st, Inv);
            if (t == typeof(Type)) return Type.GetType(st);
            if (t.IsAssignableFrom(typeof(List<string>))) return st.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
            var op = Implicit(t, typeof(string));
            if (op != null) return op.Invoke(null, new object[] { s });
            var tc = TypeDescriptor.GetConverter(t);
            if (tc != null && tc.CanConvertFrom(typeof(string))) return tc.ConvertFromInvariantString(s);
            throw new FormatException($"Cannot convert \"{s}\" into {t}");
        }

        public static double[] Nums(string s) => s.Split(',').Select(x => x.Trim()).Select(x => x.Equals("AutoSize", StringComparison.OrdinalIgnoreCase) ? -1 : double.Parse(x, NumberStyles.Float, Inv)).ToArray();
    }

    internal static class Reflect
    {
        static readonly ConcurrentDictionary<(Type, string), PropertyInfo> Props = new ConcurrentDictionary<(Type, string), PropertyInfo>();
        static readonly ConcurrentDictionary<(Type, string), bool> Missing = new ConcurrentDictionary<(Type, string), bool>();

        public static PropertyInfo Prop(Type t, string name) => Props.GetOrAdd((t, name), k =>
        {
            for (var x = k.Item1; x != null; x = x.BaseType)
            {
                var p = x.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(q => q.Name == k.Item2 && q.GetIndexParameters().Length == 0);
                if (p != null) return p;
            }
            if (k.Item1.IsInterface)
                foreach (var i in k.Item1.GetInterfaces()) { var p = i.GetProperty(k.Item2); if (p != null) return p; }
            return null;
        });

        static PropertyInfo Indexer(Type t, out Type keyType)
        {
            keyType = null;
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var ps = p.GetIndexParameters();
                if (ps.Length == 1) { keyType = ps[0].ParameterType; return p; }
            }
            return null;
        }

        public static bool TryGetPart(object obj, string part, out object value)
        {
            value = null;
            try
            {
                if (part.StartsWith("["))
                {
                    var key = part.Substring(1, part.Length - 2).Trim();
                    if (obj is IList list && int.TryParse(key, out var i)) { if (i < 0 || i >= list.Count) return false; value = list[i]; return true; }
                    var ix = Indexer(obj.GetType(), out var kt);
                    if (ix == null) return false;
                    value = ix.GetValue(obj, new[] { Conv.To(key, kt) });
                    return true;
                }
                var p = Prop(obj.GetType(), part);
                if (p == null && Missing.TryAdd((obj.GetType(), part), true)) Console.Error.WriteLine($"Binding: '{part}' property not found on '{obj.GetType().FullName}'");
                if (p == null || !p.CanRead) return false;
                value = p.GetValue(obj);
                return true;
            }
            catch (Exception e) when (e is TargetInvocationException || e is ArgumentException || e is System.Collections.Generic.KeyNotFoundException || e is FormatException) { return false; }
        }

        public static Type PartType(object obj, string part)
        {
            if (part.StartsWith("[")) return Indexer(obj.GetType(), out _)?.PropertyType;
            return Prop(obj.GetType(), part)?.PropertyType;
        }

        public static bool TrySetPart(object obj, string part, object value)
        {
            try
            {
                if (part.StartsWith("["))
                {
                    var key = part.Substring(1, part.Length - 2).Trim();
                    var ix = Indexer(obj.GetType(), out var kt);
                    if (ix == null || !ix.CanWrite || !Conv.TryTo(value, ix.PropertyType, out var iv)) return false;
                    ix.SetValue(obj, iv, new[] { Conv.To(key, kt) });
                    return true;
                }
                var p = Prop(obj.GetType(), part);
                if (p == null || !p.CanWrite || p.SetMethod == null || !p.SetMethod.IsPublic || !Conv.TryTo(value, p.PropertyType, out var v)) return false;
                if (Equals(p.GetValue(obj), v)) return true;
                p.SetValue(obj, v);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException) { return false; }
        }
    }
}
