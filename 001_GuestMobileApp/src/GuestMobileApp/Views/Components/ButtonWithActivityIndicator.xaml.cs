/*
 * Wraps a button whose shown label follows a busy flag, backed by bindable properties. Changes to
 * Text or IsBusy both go through SetTextBasedOnBusy, which writes DisplayedText: a single space
 * while busy and Text otherwise. A ButtonStyle change copies an int CornerRadius setter from the
 * new style onto the inner button. The other properties only store their values; this code reads
 * none of them.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonWithActivityIndicator : ContentView
    {
        /// <summary>
        /// Text is the source label; each change recomputes DisplayedText using the current IsBusy
        /// value.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string),
            typeof(ButtonWithActivityIndicator), string.Empty, propertyChanged: OnTextChanged);

        /// <summary>
        /// Derived from Text and IsBusy; a value set here directly is replaced on the next change
        /// to either of them.
        /// </summary>
        public static readonly BindableProperty DisplayedTextProperty = BindableProperty.Create(nameof(DisplayedText),
            typeof(string), typeof(ButtonWithActivityIndicator), string.Empty);

        /// <summary>
        /// Each change rewrites DisplayedText, so toggling this flag blanks or restores the label.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool),
            typeof(ButtonWithActivityIndicator), false, propertyChanged: OnIsBusyChanged);

        /// <summary>
        /// Defaults to null; the change handler treats a null style as having no corner radius to
        /// copy.
        /// </summary>
        public static readonly BindableProperty ButtonStyleProperty = BindableProperty.Create(nameof(ButtonStyle), typeof(Style),
           typeof(ButtonWithActivityIndicator), propertyChanged: StyleUpdated, defaultValue: null);

        public static readonly BindableProperty ButtonCommandProperty = BindableProperty.Create(nameof(ButtonCommand), typeof(Command),
            typeof(ButtonWithActivityIndicator));

        public static readonly BindableProperty ButtonCommandParameterProperty = BindableProperty.Create(nameof(ButtonCommandParameter), typeof(object),
            typeof(ButtonWithActivityIndicator));

        /// <summary>
        /// Falls back to white when nothing is bound.
        /// </summary>
        public static readonly BindableProperty ActivityIndicatorColorProperty = BindableProperty.Create(nameof(ActivityIndicatorColor),
            typeof(Color), typeof(ButtonWithActivityIndicator), defaultValue: Color.White);

        /// <summary>
        /// No default is given, so this reads as 0 until it is set.
        /// </summary>
        public static readonly BindableProperty ButtonHeightProperty = BindableProperty.Create(nameof(ButtonHeight), typeof(double), typeof(ButtonWithActivityIndicator));

        public static readonly BindableProperty AccessibilityNameProperty = BindableProperty.Create(nameof(AccessibilityName), typeof(string), typeof(ButtonWithActivityIndicator));

        public static readonly BindableProperty AccessibilityHelpTextProperty = BindableProperty.Create(nameof(AccessibilityHelpText), typeof(string), typeof(ButtonWithActivityIndicator));

        public string buttonText = "";

        public ButtonWithActivityIndicator()
        {
            InitializeComponent();
        }

        public string AccessibilityName
        {
            get => (string)this.GetValue(AccessibilityNameProperty);
            set => this.SetValue(AccessibilityNameProperty, value);
        }

        public string AccessibilityHelpText
        {
            get => (string)this.GetValue(AccessibilityHelpTextProperty);
            set => this.SetValue(AccessibilityHelpTextProperty, value);
        }

        public double ButtonHeight
        {
            get => (double)this.GetValue(ButtonHeightProperty);
            set => this.SetValue(ButtonHeightProperty, value);
        }

        public string Text
        {
            get => (string)this.GetValue(TextProperty);
            set => this.SetValue(TextProperty, value);
        }

        public string DisplayedText
        {
            get => (string)this.GetValue(DisplayedTextProperty);
            set => this.SetValue(DisplayedTextProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)this.GetValue(IsBusyProperty);
            set => this.SetValue(IsBusyProperty, value);
        }

        public Style ButtonStyle
        {
            get => (Style)this.GetValue(ButtonStyleProperty);
            set => this.SetValue(ButtonStyleProperty, value);
        }

        public Command ButtonCommand
        {
            get => (Command)this.GetValue(ButtonCommandProperty);
            set => this.SetValue(ButtonCommandProperty, value);
        }

        public object ButtonCommandParameter
        {
            get => this.GetValue(ButtonCommandParameterProperty);
            set => this.SetValue(ButtonCommandParameterProperty, value);
        }

        public Color ActivityIndicatorColor
        {
            get => (Color)this.GetValue(ActivityIndicatorColorProperty);
            set => this.SetValue(ActivityIndicatorColorProperty, value);
        }

        private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Handlers are static and shared, so the sender is checked before its members are
            // used.
            if (!(bindable is ButtonWithActivityIndicator view))
            {
                return;
            }

            // Pairs the new text with the current busy state, so a text change made while busy
            // stays hidden until IsBusy turns false.
            SetTextBasedOnBusy(view, view.IsBusy, newValue as string);
        }

        private static void OnIsBusyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is ButtonWithActivityIndicator view))
            {
                return;
            }

            // Pairs the new busy value with the current Text, so clearing the flag restores the
            // latest text.
            SetTextBasedOnBusy(view, (bool)newValue, view.Text);
        }

        private static void SetTextBasedOnBusy(ButtonWithActivityIndicator control, bool isBusy, string text)
        {
            // For example, with Text "Pay" and IsBusy true the label becomes " "; when IsBusy
            // returns to false it becomes "Pay" again.
            control.DisplayedText = isBusy ? " " : text;
        }

        private static void StyleUpdated(BindableObject bindable, object oldValue, object newValue)
        {
            // Yields null when the style is null, when no setter targets a property named
            // CornerRadius, or when the first such setter's value is not a boxed int.
            var cornerValueInStyle = ((Style)newValue)?.Setters?.FirstOrDefault(s => s.Property.PropertyName.Equals("CornerRadius"))?.Value as int?;
            // When no value is found, the button keeps whatever corner radius it already had;
            // nothing is reset.
            if (cornerValueInStyle != null)
            {
                ((ButtonWithActivityIndicator)bindable).button.CornerRadius = cornerValueInStyle.Value;
            }
        }
    }
}
