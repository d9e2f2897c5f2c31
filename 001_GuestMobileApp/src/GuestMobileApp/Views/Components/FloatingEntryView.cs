/*
 * Wraps one Entry in a content view and forwards four bindable properties to it: Title becomes the
 * placeholder, Text is bound two-way so typing flows back out, and KeyboardType and IsPassword
 * pass straight through. The bindings are made once in the constructor with this view as their
 * source. The inner Entry is exposed for callers that need the control itself, as the contact
 * detail pages do.
 */
using Xamarin.Forms;

namespace GuestMobileApp.Views.Components
{
    /// <summary>
    /// An entry whose title stands as its placeholder.
    /// </summary>
    public class FloatingEntryView : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(FloatingEntryView));
        /// <summary>
        /// TwoWay by default, so a binding on Text from XAML also receives what the user types
        /// without asking for that mode.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(FloatingEntryView), defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty KeyboardTypeProperty = BindableProperty.Create(nameof(KeyboardType), typeof(Keyboard), typeof(FloatingEntryView), Keyboard.Default);
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(FloatingEntryView), false);

        public FloatingEntryView()
        {
            GetEntryField = new Entry();
            // With source: this the paths are read from this view's own properties, not from its
            // BindingContext, so they hold whatever view model the page binds to the view.
            GetEntryField.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Title), source: this));
            GetEntryField.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            GetEntryField.SetBinding(InputView.KeyboardProperty, new Binding(nameof(KeyboardType), source: this));
            GetEntryField.SetBinding(Entry.IsPasswordProperty, new Binding(nameof(IsPassword), source: this));
            Content = GetEntryField;
        }

        /// <summary>
        /// Set once in the constructor, so callers always get the Entry the bindings target.
        /// </summary>
        public Entry GetEntryField { get; }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Keyboard KeyboardType { get => (Keyboard)GetValue(KeyboardTypeProperty); set => SetValue(KeyboardTypeProperty, value); }
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
    }
}
