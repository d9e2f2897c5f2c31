// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): styles, setters, resource dictionaries, triggers and behaviors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }
        internal object ValueFor(BindableProperty p) => Value is string && p.ReturnType != typeof(string) && p.ReturnType != typeof(object) ? Conv.To(Value, p.ReturnType) : Value;
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public bool CanCascade { get; set; }
        public string Class { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public IList<Behavior> Behaviors { get; } = new List<Behavior>();
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

        IEnumerable<Style> Chain() { for (var s = this; s != null; s = s.BasedOn) yield return s; }

        internal void Apply(BindableObject target)
        {
            foreach (var s in Chain().Reverse())
                foreach (var setter in s.Setters)
                    if (setter.Property != null) target.SetCore(setter.Property, setter.ValueFor(setter.Property), BindableObject.ValueSource.Style);
            if (target is VisualElement ve)
                foreach (var s in Chain())
                {
                    foreach (var b in s.Behaviors) if (!ve.Behaviors.Contains(b)) ve.Behaviors.Add(b);
                    foreach (var t in s.Triggers) if (!ve.Triggers.Contains(t)) ve.Triggers.Add(t);
                }
        }

        internal void Unapply(BindableObject target)
        {
            foreach (var s in Chain())
                foreach (var setter in s.Setters)
                    if (setter.Property != null) target.Unset(setter.Property, true);
            if (target is VisualElement ve)
                foreach (var s in Chain())
                {
                    foreach (var b in s.Behaviors) ve.Behaviors.Remove(b);
                    foreach (var t in s.Triggers) ve.Triggers.Remove(t);
                }
        }
    }

    public class ResourceDictionary : IDictionary<string, object>
    {
        internal static bool AnyImplicit;
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        readonly List<ResourceDictionary> _merged = new List<ResourceDictionary>();
        internal readonly List<StyleSheets.StyleSheet> StyleSheets = new List<StyleSheets.StyleSheet>();
        internal event EventHandler ValuesChanged;

        public ICollection<ResourceDictionary> MergedDictionaries => new MergedList(this);
        void Changed() => ValuesChanged?.Invoke(this, EventArgs.Empty);

        public object this[string index]
        {
            get => TryGetValue(index, out var v) ? v : throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
            set { _inner[index] = value; Note(value, index); Changed(); }
        }

        void Note(object v, string key)
        {
            if (v is Style s && s.TargetType != null && key == s.TargetType.FullName) { AnyImplicit = true; ResourceLookup.Active = true; }
        }

        public void Add(string key, object value) { _inner.Add(key, value); Note(value, key); Changed(); }
        /// <summary>
        /// This stub ignores Class, so a class style is filed under its TargetType name like an
        /// implicit one. It also goes through the indexer, so a second style for the same type
        /// silently replaces the first. Xamarin.Forms files class styles separately and throws
        /// ArgumentException on a duplicate implicit key.
        /// </summary>
        public void Add(Style style)
        {
            if (style.TargetType == null) throw new ArgumentException("Implicit styles need a TargetType");
            this[style.TargetType.FullName] = style;
        }
        public void Add(ResourceDictionary mergedResourceDictionary) => MergedDictionaries.Add(mergedResourceDictionary);
        public void Add(StyleSheets.StyleSheet styleSheet) => StyleSheets.Add(styleSheet);

        public bool TryGetValue(string key, out object value)
        {
            if (key != null && _inner.TryGetValue(key, out value)) return true;
            for (int i = _merged.Count - 1; i >= 0; i--) if (_merged[i].TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public bool ContainsKey(string key) => TryGetValue(key, out _);
        public bool Remove(string key) { var r = _inner.Remove(key); if (r) Changed(); return r; }
        public void Clear() { _inner.Clear(); Changed(); }
        public int Count => _inner.Count;
        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public bool IsReadOnly => false;
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => Remove(item.Key);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        sealed class MergedList : ICollection<ResourceDictionary>
        {
            readonly ResourceDictionary _o;
            public MergedList(ResourceDictionary o) { _o = o; }
            public int Count => _o._merged.Count;
            public bool IsReadOnly => false;
            public void Add(ResourceDictionary item)
            {
                _o._merged.Add(item);
                item.ValuesChanged += (s, e) => _o.Changed();
                foreach (var kv in item._inner) _o.Note(kv.Value, kv.Key);
                _o.Changed();
            }
            public void Clear() { _o._merged.Clear(); _o.Changed(); }
            public bool Contains(ResourceDictionary item) => _o._merged.Contains(item);
            public void CopyTo(ResourceDictionary[] array, int arrayIndex) => _o._merged.CopyTo(array, arrayIndex);
            public bool Remove(ResourceDictionary item) { var r = _o._merged.Remove(item); _o.Changed(); return r; }
            public IEnumerator<ResourceDictionary> GetEnumerator() => _o._merged.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    public interface IAttachedObject
    {
        void AttachTo(BindableObject bindable);
        void DetachFrom(BindableObject bindable);
    }

    public abstract class Behavior : BindableObject, IAttachedObject
    {
        internal Behavior(Type associatedType) { AssociatedType = associatedType; }
        protected Type AssociatedType { get; }
        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }

        void IAttachedObject.AttachTo(BindableObject bindable) => AttachTo(bindable);
        void IAttachedObject.DetachFrom(BindableObject bindable) => DetachFrom(bindable);
        internal void AttachTo(BindableObject bindable)
        {
            if (!AssociatedType.IsInstanceOfType(bindable)) throw new InvalidOperationException($"bindable not of type {AssociatedType}");
            OnAttachedTo(bindable);
        }
        internal void DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T)) { }
        protected override void OnAttachedTo(BindableObject bindable) { base.OnAttachedTo(bindable); OnAttachedTo((T)bindable); }
        protected virtual void OnAttachedTo(T bindable) { }
        protected override void OnDetachingFrom(BindableObject bindable) { OnDetachingFrom((T)bindable); base.OnDetachingFrom(bindable); }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public abstract class TriggerBase : BindableObject, IAttachedObject
    {
        internal TriggerBase(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public bool IsSealed { get; set; }
        readonly List<BindableObject> _targets = new List<BindableObject>();

        void IAttachedObject.AttachTo(BindableObject bindable) => AttachTo(bindable);
        void IAttachedObject.DetachFrom(BindableObject bindable) => DetachFrom(bindable);

        /// <summary>
        /// Attaching leaves IsSealed untouched in this stub, so Setters stay editable after use.
        /// Xamarin.Forms seals a trigger when it is attached.
        /// </summary>
        internal void AttachTo(BindableObject b)
        {
            _targets.Add(b);
            b.PropertyChanged += OnTargetChanged;
            Evaluate(b);
        }

        internal void DetachFrom(BindableObject b)
        {
            _targets.Remove(b);
            b.PropertyChanged -= OnTargetChanged;
            Switch(b, false);
        }

        void OnTargetChanged(object s, System.ComponentModel.PropertyChangedEventArgs e) { if (Watches(e.PropertyName)) Evaluate((BindableObject)s); }

        internal abstract bool Watches(string propertyName);
        internal abstract bool Condition(BindableObject b);

        void Evaluate(BindableObject b) => Switch(b, Condition(b));

        void Switch(BindableObject b, bool on)
        {
            foreach (var s in Setters) if (s.Property != null && s.Property != PropertyWatched) b.SetTrigger(s.Property, on ? s.ValueFor(s.Property) : null, on);
        }

        internal virtual BindableProperty PropertyWatched => null;
    }

    [ContentProperty("Setters")]
    public sealed class Trigger : TriggerBase
    {
        public Trigger() : base(typeof(BindableObject)) { }
        public Trigger(Type targetType) : base(targetType) { }
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        internal override BindableProperty PropertyWatched => Property;
        internal override bool Watches(string propertyName) => Property != null && propertyName == Property.PropertyName;
        internal override bool Condition(BindableObject b)
            => Property != null && Equals(b.GetValue(Property), Value is string ? Conv.To(Value, Property.ReturnType) : Value);
    }
}

namespace Xamarin.Forms.StyleSheets
{
    public sealed class StyleSheet
    {
        public Uri Source { get; set; }
    }
}
