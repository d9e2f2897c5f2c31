// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): headless binding core (BindableObject, BindableProperty, Binding).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Keeps each object's property values in per-property slots. A read takes the trigger value
    /// first, then the set value, then the inherited context or a creator-made default, and finally
    /// the property's default. Local, style, binding and dynamic-resource writes all go through one
    /// setter, which converts, validates and coerces the value, raises change events and pushes
    /// two-way values back through a reflection-based path binding.
    /// </summary>
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }
    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate object CoerceValueDelegate(BindableObject bindable, object value);
    public delegate object CreateDefaultValueDelegate(BindableObject bindable);
    public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);

    public class PropertyChangingEventArgs : EventArgs
    {
        public PropertyChangingEventArgs(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        internal ValidateValueDelegate Validate;
        internal BindingPropertyChangedDelegate Changed;
        internal BindingPropertyChangingDelegate Changing;
        internal CoerceValueDelegate Coerce;
        internal CreateDefaultValueDelegate Creator;

        BindableProperty(string name, Type type, Type owner, object def, BindingMode mode, bool attached)
        {
            PropertyName = name; ReturnType = type; DeclaringType = owner; DefaultBindingMode = mode; IsAttached = attached;
            // A default that Conv.TryTo cannot convert is kept as given, whereas Xamarin.Forms
            // throws an ArgumentException when a non-null default does not match the return type.
            DefaultValue = def == null ? Conv.Default(type) : Conv.TryTo(def, type, out var v) ? v : def;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        internal bool IsAttached { get; }

        /// <summary>
        /// This stub has no null checks on propertyName, returnType or declaringType, unlike
        /// Xamarin.Forms, which throws ArgumentNullException for each of them.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => Make(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => Make(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true);

        static BindableProperty Make(string n, Type t, Type o, object d, BindingMode m, ValidateValueDelegate v, BindingPropertyChangedDelegate c,
            BindingPropertyChangingDelegate ci, CoerceValueDelegate co, CreateDefaultValueDelegate cr, bool att)
            => new BindableProperty(n, t, o, d, m == BindingMode.Default ? BindingMode.OneWay : m, att) { Validate = v, Changed = c, Changing = ci, Coerce = co, Creator = cr };

        public override string ToString() => DeclaringType?.Name + "." + PropertyName;
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject),
            null, BindingMode.OneWay, null, (b, o, n) => b.ContextChanged());

        internal sealed class Slot { public object Value, Default, TrigValue; public bool Set, FromStyle, HasDefault, Trig; public BindingExpression Expr; public string Dyn; }
        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        internal object InheritedContext;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext { get => GetValue(BindingContextProperty); set => SetValue(BindingContextProperty, value); }

        Slot GetSlot(BindableProperty p)
        {
            if (!_slots.TryGetValue(p, out var s)) _slots[p] = s = new Slot();
            return s;
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            _slots.TryGetValue(property, out var s);
            if (s != null && s.Trig) return s.TrigValue;
            if (s != null && s.Set) return s.Value;
            if (property == BindingContextProperty) return InheritedContext;
            if (property.Creator != null)
            {
                s ??= GetSlot(property);
                if (!s.HasDefault) { s.Default = property.Creator(this); s.HasDefault = true; }
                return s.Default;
            }
            return property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value) => SetCore(property, value, ValueSource.Local);

        internal enum ValueSource { Local, Style, Binding, Dynamic }

        internal void SetCore(BindableProperty p, object value, ValueSource src)
        {
            if (p == null) throw new ArgumentNullException(nameof(p));
            var s = GetSlot(p);
            if (src == ValueSource.Style && s.Set && !s.FromStyle) return;
            if (src == ValueSource.Local)
            {
                if (s.Expr != null && s.Expr.Mode != BindingMode.TwoWay && s.Expr.Mode != BindingMode.OneWayToSource) { s.Expr.Detach(); s.Expr = null; }
                s.Dyn = null;
            }
            if (!Conv.TryTo(value, p.ReturnType, out var v))
            {
                if (src == ValueSource.Binding) return;
                throw new ArgumentException($"Value {value} is an invalid value for {p.PropertyName}", nameof(value));
            }
            if (p.Validate != null && !p.Validate(this, v)) throw new ArgumentException($"Value is an invalid value for {p.PropertyName}", nameof(value));
            if (p.Coerce != null) v = p.Coerce(this, v);
            if (s.Trig) { s.Value = v; s.Set = true; s.FromStyle = src == ValueSource.Style; return; }
            var old = GetValue(p);
            bool same = Equals(old, v);
            if (!same) { p.Changing?.Invoke(this, old, v); OnPropertyChanging(p.PropertyName); }
            s.Value = v; s.Set = true; s.FromStyle = src == ValueSource.Style;
            if (!same) { p.Changed?.Invoke(this, old, v); OnPropertyChanged(p.PropertyName); }
            if (src != ValueSource.Binding && s.Expr != null) s.Expr.PushBack(v);
        }

        internal bool IsSetLocally(BindableProperty p) => _slots.TryGetValue(p, out var s) && s.Set && !s.FromStyle;

        public void ClearValue(BindableProperty property) => Unset(property, false);

        internal void Unset(BindableProperty p, bool onlyStyle)
        {
            if (!_slots.TryGetValue(p, out var s) || !s.Set || (onlyStyle && !s.FromStyle)) return;
            var old = GetValue(p);
            s.Set = false; s.Value = null; s.FromStyle = false;
            var now = GetValue(p);
            if (!Equals(old, now)) { p.Changed?.Invoke(this, old, now); OnPropertyChanged(p.PropertyName); }
        }

        internal void SetTrigger(BindableProperty p, object value, bool on)
        {
            var s = GetSlot(p);
            var old = GetValue(p);
            s.Trig = on; s.TrigValue = on ? Conv.To(value, p.ReturnType) : null;
            var now = GetValue(p);
            if (!Equals(old, now)) { p.Changed?.Invoke(this, old, now); OnPropertyChanged(p.PropertyName); }
        }

        public bool IsSet(BindableProperty targetProperty) => _slots.TryGetValue(targetProperty, out var s) && s.Set;

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            // Any BindingBase other than Binding is rejected here with ArgumentNullException.
            // Xamarin.Forms accepts every non-null BindingBase and throws that exception only for
            // null.
            if (!(binding is Binding b)) throw new ArgumentNullException(nameof(binding));
            var s = GetSlot(targetProperty);
            s.Expr?.Detach();
            s.Dyn = null;
            s.Expr = new BindingExpression(this, targetProperty, b);
            s.Expr.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (_slots.TryGetValue(property, out var s) && s.Expr != null) { s.Expr.Detach(); s.Expr = null; }
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            var s = GetSlot(property);
            s.Expr?.Detach(); s.Expr = null;
            s.Dyn = key;
            ApplyDynamic(property, s);
        }

        internal void ApplyDynamicResources()
        {
            foreach (var kv in new List<KeyValuePair<BindableProperty, Slot>>(_slots))
                if (kv.Value.Dyn != null) ApplyDynamic(kv.Key, kv.Value);
        }

        void ApplyDynamic(BindableProperty p, Slot s)
        {
            if (ResourceLookup.TryFind(this, s.Dyn, out var v)) { var k = s.Dyn; SetCore(p, v, ValueSource.Dynamic); s.Dyn = k; }
        }

        internal bool HasDynamicResources { get { foreach (var s in _slots.Values) if (s.Dyn != null) return true; return false; } }

        protected void ApplyBindings()
        {
            foreach (var kv in new List<KeyValuePair<BindableProperty, Slot>>(_slots))
                if (kv.Value.Expr != null && kv.Key != BindingContextProperty) kv.Value.Expr.Apply();
        }

        void ContextChanged()
        {
            ApplyBindings();
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null || ReferenceEquals(bindable.InheritedContext, value)) return;
            bindable.InheritedContext = value;
            if (bindable._slots.TryGetValue(BindingContextProperty, out var s))
            {
                if (s.Expr != null) { s.Expr.Apply(); return; }
                if (s.Set) return;
            }
            bindable.OnPropertyChanged(nameof(BindingContext));
            bindable.ContextChanged();
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, null, stringFormat));
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding() { }
        /// <summary>
        /// A null or blank path is accepted here and yields no parts, so the binding reads its
        /// source itself. The Xamarin.Forms constructor throws ArgumentNullException for a null
        /// path and ArgumentException for a blank one.
        /// </summary>
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }
        public string Path { get; set; } = ".";
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
    }

    internal sealed class BindingExpression
    {
        readonly BindableObject _target;
        readonly BindableProperty _prop;
        readonly Binding _b;
        readonly string[] _parts;
        readonly List<(INotifyPropertyChanged obj, PropertyChangedEventHandler h)> _subs = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        public readonly BindingMode Mode;
        bool _detached;

        public BindingExpression(BindableObject target, BindableProperty prop, Binding b)
        {
            _target = target; _prop = prop; _b = b;
            Mode = b.Mode != BindingMode.Default ? b.Mode : prop.DefaultBindingMode;
            _parts = SplitPath(b.Path);
        }

        static string[] SplitPath(string path)
        {
            var list = new List<string>();
            if (string.IsNullOrWhiteSpace(path)) return list.ToArray();
            foreach (var seg in path.Trim().Split('.'))
            {
                var s = seg.Trim();
                int i;
                while ((i = s.IndexOf('[')) >= 0)
                {
                    if (i > 0) list.Add(s.Substring(0, i));
                    int j = s.IndexOf(']', i);
                    list.Add(s.Substring(i, j - i + 1));
                    s = s.Substring(j + 1);
                }
                if (s.Length > 0) list.Add(s);
            }
            return list.ToArray();
        }

        object Source => _b.Source ?? (_prop == BindableObject.BindingContextProperty ? _target.InheritedContext : _target.BindingContext);

        public void Detach()
        {
            foreach (var (o, h) in _subs) o.PropertyChanged -= h;
            _subs.Clear();
        }

        public void Apply()
        {
            Detach();
            if (_detached) return;
            object cur = Source;
            bool ok = cur != null || _parts.Length == 0;
            for (int i = 0; i < _parts.Length && ok; i++)
            {
                if (cur == null) { ok = false; break; }
                if (Mode != BindingMode.OneTime && cur is INotifyPropertyChanged npc) Watch(npc, _parts[i]);
                ok = Reflect.TryGetPart(cur, _parts[i], out cur);
            }
            if (Mode == BindingMode.OneWayToSource) { PushBack(_target.GetValue(_prop)); return; }
            object value;
            if (!ok) value = _b.FallbackValue ?? _prop.DefaultValue;
            else
            {
                value = cur;
                if (_b.Converter != null) value = _b.Converter.Convert(value, _prop.ReturnType, _b.ConverterParameter, CultureInfo.CurrentUICulture);
                if (_b.StringFormat != null && value != null) value = string.Format(CultureInfo.CurrentUICulture, _b.StringFormat, value);
                if (value == null && _b.TargetNullValue != null) value = _b.TargetNullValue;
            }
            _target.SetCore(_prop, value, BindableObject.ValueSource.Binding);
        }

        void Watch(INotifyPropertyChanged npc, string part)
        {
            bool indexer = part.StartsWith("[");
            PropertyChangedEventHandler h = (s, e) =>
            {
                var n = e.PropertyName;
                if (string.IsNullOrEmpty(n) || n == part || (indexer && (n == "Item" || n.StartsWith("Item[")))) Apply();
            };
            npc.PropertyChanged += h;
            _subs.Add((npc, h));
        }

        public void PushBack(object value)
        {
            if (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource) return;
            if (_parts.Length == 0) return;
            object cur = Source;
            for (int i = 0; i < _parts.Length - 1; i++)
                if (cur == null || !Reflect.TryGetPart(cur, _parts[i], out cur)) return;
            if (cur == null) return;
            if (_b.Converter != null) value = _b.Converter.ConvertBack(value, Reflect.PartType(cur, _parts[_parts.Length - 1]) ?? typeof(object), _b.ConverterParameter, CultureInfo.CurrentUICulture);
            Reflect.TrySetPart(cur, _parts[_parts.Length - 1], value);
        }
    }
}
