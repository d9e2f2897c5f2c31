// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): controls (Label, Button, Entry, Switch, Picker, Image, ...) with the device-side actions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Declares the controls as bindable properties built through one helper. Command properties
    /// hook CanExecuteChanged so that the element's enabled state follows the command. Each control
    /// adds methods that act as the device would, such as clicking, typing, toggling and selecting,
    /// and these run commands and raise the matching events.
    /// </summary>
    internal static class BP
    {
        public static BindableProperty Make<TOwner>(string name, Type type, object def = null, BindingMode mode = BindingMode.OneWay, BindingPropertyChangedDelegate changed = null)
            => BindableProperty.Create(name, type, typeof(TOwner), def, mode, null, changed);

        public static BindableProperty Command<TOwner>(string name = "Command") where TOwner : VisualElement
            => Make<TOwner>(name, typeof(ICommand), null, BindingMode.OneWay, (b, o, n) => CommandState.Watch((VisualElement)b, (ICommand)o, (ICommand)n));
    }

    internal static class CommandState
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, EventHandler> Handlers = new System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, EventHandler>();

        public static void Watch(VisualElement e, ICommand old, ICommand now)
        {
            if (!Handlers.TryGetValue(e, out var h)) { h = (s, a) => Update(e); Handlers.Add(e, h); }
            if (old != null) old.CanExecuteChanged -= h;
            if (now != null) now.CanExecuteChanged += h;
            Update(e);
        }

        public static void Update(VisualElement e)
        {
            var n = e is SearchBar ? "SearchCommand" : "Command";
            var p = e.GetType().GetProperty(n + "Parameter")?.GetValue(e);
            var c = e.GetType().GetProperty(n)?.GetValue(e) as ICommand;
            e.IsEnabledCore = c == null || c.CanExecute(p);
        }
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    [ContentProperty("Text")]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BP.Make<Label>(nameof(Text), typeof(string));
        public static readonly BindableProperty FormattedTextProperty = BP.Make<Label>(nameof(FormattedText), typeof(FormattedString), null, BindingMode.OneWay,
            (b, o, n) => { ((Element)b).Detach((BindableObject)o); ((Element)b).Attach((BindableObject)n); });
        public static readonly BindableProperty TextColorProperty = BP.Make<Label>(nameof(TextColor), typeof(Color), Color.Default);
        /// <summary>
        /// Font sizes here default to a fixed 14.0, whereas Xamarin.Forms derives the default font
        /// size from the platform's default named size.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BP.Make<Label>(nameof(FontSize), typeof(double), 14.0);
        public static readonly BindableProperty FontFamilyProperty = BP.Make<Label>(nameof(FontFamily), typeof(string));
        public static readonly BindableProperty FontAttributesProperty = BP.Make<Label>(nameof(FontAttributes), typeof(FontAttributes), FontAttributes.None);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BP.Make<Label>(nameof(HorizontalTextAlignment), typeof(TextAlignment), TextAlignment.Start);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BP.Make<Label>(nameof(VerticalTextAlignment), typeof(TextAlignment), TextAlignment.Start);
        public static readonly BindableProperty LineBreakModeProperty = BP.Make<Label>(nameof(LineBreakMode), typeof(LineBreakMode), LineBreakMode.WordWrap);
        public static readonly BindableProperty PaddingProperty = BP.Make<Label>(nameof(Padding), typeof(Thickness), default(Thickness));
        public static readonly BindableProperty TextDecorationsProperty = BP.Make<Label>(nameof(TextDecorations), typeof(TextDecorations), TextDecorations.None);
        public static readonly BindableProperty XAlignProperty = HorizontalTextAlignmentProperty;
        public static readonly BindableProperty YAlignProperty = VerticalTextAlignmentProperty;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public TextAlignment XAlign { get => HorizontalTextAlignment; set => HorizontalTextAlignment = value; }
        public TextAlignment YAlign { get => VerticalTextAlignment; set => VerticalTextAlignment = value; }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
    }

    [ContentProperty("Text")]
    public class Span : GestureElement
    {
        public static readonly BindableProperty TextProperty = BP.Make<Span>(nameof(Text), typeof(string), "");
        public static readonly BindableProperty TextColorProperty = BP.Make<Span>(nameof(TextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty BackgroundColorProperty = BP.Make<Span>(nameof(BackgroundColor), typeof(Color), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BP.Make<Span>(nameof(FontSize), typeof(double), 14.0);
        public static readonly BindableProperty FontFamilyProperty = BP.Make<Span>(nameof(FontFamily), typeof(string));
        public static readonly BindableProperty FontAttributesProperty = BP.Make<Span>(nameof(FontAttributes), typeof(FontAttributes), FontAttributes.None);
        public static readonly BindableProperty TextDecorationsProperty = BP.Make<Span>(nameof(TextDecorations), typeof(TextDecorations), TextDecorations.None);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color ForegroundColor { get => TextColor; set => TextColor = value; }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
    }

    public class GestureElement : Element
    {
        IList<IGestureRecognizer> _gestures;
        public IList<IGestureRecognizer> GestureRecognizers => _gestures ??= new ElementList<IGestureRecognizer>(g => Attach(g as BindableObject), g => Detach(g as BindableObject));
    }

    [ContentProperty("Spans")]
    public class FormattedString : Element
    {
        readonly ElementList<Span> _spans;
        public FormattedString() { _spans = new ElementList<Span>(s => { Attach(s); s.PropertyChanged += SpanChanged; }, s => { Detach(s); s.PropertyChanged -= SpanChanged; }); }
        void SpanChanged(object s, System.ComponentModel.PropertyChangedEventArgs e) => OnPropertyChanged("Spans");
        public IList<Span> Spans => _spans;
        public override string ToString() => string.Concat(_spans.Select(s => s.Text));
        public static implicit operator FormattedString(string text) => new FormattedString { Spans = { new Span { Text = text } } };
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BP.Make<Button>(nameof(Text), typeof(string));
        public static readonly BindableProperty CommandProperty = BP.Command<Button>();
        public static readonly BindableProperty CommandParameterProperty = BP.Make<Button>(nameof(CommandParameter), typeof(object), null, BindingMode.OneWay, (b, o, n) => CommandState.Update((VisualElement)b));
        public static readonly BindableProperty TextColorProperty = BP.Make<Button>(nameof(TextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty BorderColorProperty = BP.Make<Button>(nameof(BorderColor), typeof(Color), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BP.Make<Button>(nameof(BorderWidth), typeof(double), -1.0);
        public static readonly BindableProperty CornerRadiusProperty = BP.Make<Button>(nameof(CornerRadius), typeof(int), -1);
        public static readonly BindableProperty FontSizeProperty = BP.Make<Button>(nameof(FontSize), typeof(double), 14.0);
        public static readonly BindableProperty FontFamilyProperty = BP.Make<Button>(nameof(FontFamily), typeof(string));
        public static readonly BindableProperty FontAttributesProperty = BP.Make<Button>(nameof(FontAttributes), typeof(FontAttributes), FontAttributes.None);
        public static readonly BindableProperty ImageSourceProperty = BP.Make<Button>(nameof(ImageSource), typeof(ImageSource));
        public static readonly BindableProperty PaddingProperty = BP.Make<Button>(nameof(Padding), typeof(Thickness), default(Thickness));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public FileImageSource Image { get => ImageSource as FileImageSource; set => ImageSource = value; }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;

        /// <summary>
        /// Here a click also raises Pressed and then Released, before the command runs. In
        /// Xamarin.Forms, SendClicked runs the command and raises only Clicked, and the press
        /// events come from separate calls.
        /// </summary>
        public void SendClicked()
        {
            if (!IsEnabled) return;
            Pressed?.Invoke(this, EventArgs.Empty);
            Released?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ImageButton : View
    {
        public static readonly BindableProperty SourceProperty = BP.Make<ImageButton>(nameof(Source), typeof(ImageSource));
        public static readonly BindableProperty CommandProperty = BP.Command<ImageButton>();
        public static readonly BindableProperty CommandParameterProperty = BP.Make<ImageButton>(nameof(CommandParameter), typeof(object), null, BindingMode.OneWay, (b, o, n) => CommandState.Update((VisualElement)b));
        public static readonly BindableProperty AspectProperty = BP.Make<ImageButton>(nameof(Aspect), typeof(Aspect), Aspect.AspectFit);
        public static readonly BindableProperty BorderColorProperty = BP.Make<ImageButton>(nameof(BorderColor), typeof(Color), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BP.Make<ImageButton>(nameof(BorderWidth), typeof(double), -1.0);
        public static readonly BindableProperty CornerRadiusProperty = BP.Make<ImageButton>(nameof(CornerRadius), typeof(int), -1);
        public static readonly BindableProperty PaddingProperty = BP.Make<ImageButton>(nameof(Padding), typeof(Thickness), default(Thickness));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public event EventHandler Clicked;

        public void SendClicked()
        {
            if (!IsEnabled) return;
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BP.Make<Image>(nameof(Source), typeof(ImageSource));
        public static readonly BindableProperty AspectProperty = BP.Make<Image>(nameof(Aspect), typeof(Aspect), Aspect.AspectFit);
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BP.Make<BoxView>(nameof(Color), typeof(Color), Color.Default);
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BP.Make<ActivityIndicator>(nameof(IsRunning), typeof(bool), false);
        public static readonly BindableProperty ColorProperty = BP.Make<ActivityIndicator>(nameof(Color), typeof(Color), Color.Default);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BP.Make<InputView>(nameof(Text), typeof(string), null, BindingMode.TwoWay,
            (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty PlaceholderProperty = BP.Make<InputView>(nameof(Placeholder), typeof(string));
        public static readonly BindableProperty TextColorProperty = BP.Make<InputView>(nameof(TextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty KeyboardProperty = BP.Make<InputView>(nameof(Keyboard), typeof(Keyboard), Keyboard.Default);
        public static readonly BindableProperty FontSizeProperty = BP.Make<InputView>(nameof(FontSize), typeof(double), 14.0);
        public static readonly BindableProperty FontFamilyProperty = BP.Make<InputView>(nameof(FontFamily), typeof(string));
        public static readonly BindableProperty FontAttributesProperty = BP.Make<InputView>(nameof(FontAttributes), typeof(FontAttributes), FontAttributes.None);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BP.Make<InputView>(nameof(HorizontalTextAlignment), typeof(TextAlignment), TextAlignment.Start);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public event EventHandler<TextChangedEventArgs> TextChanged;

        public virtual void SendTyped(string text)
        {
            Focus();
            Text = text;
        }
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = BP.Make<Entry>(nameof(IsPassword), typeof(bool), false);
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public event EventHandler Completed;

        public void SendCompleted()
        {
            if (!IsEnabled) return;
            Completed?.Invoke(this, EventArgs.Empty);
        }

        public override void SendTyped(string text) { base.SendTyped(text); SendCompleted(); }
    }

    public class Editor : InputView
    {
        public event EventHandler Completed;
        /// <summary>
        /// This raises Completed even when the editor is disabled. Entry here, and Xamarin.Forms'
        /// Editor.SendCompleted, check IsEnabled first.
        /// </summary>
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
        public override void SendTyped(string text) { base.SendTyped(text); Unfocus(); SendCompleted(); }
    }

    public class SearchBar : InputView
    {
        public static readonly BindableProperty SearchCommandProperty = BP.Command<SearchBar>("SearchCommand");
        /// <summary>
        /// No change callback is registered here, so changing the parameter does not re-check
        /// CanExecute. In Xamarin.Forms, a change to this property re-evaluates the search
        /// command's enabled state.
        /// </summary>
        public static readonly BindableProperty SearchCommandParameterProperty = BP.Make<SearchBar>(nameof(SearchCommandParameter), typeof(object));
        public static readonly BindableProperty CancelButtonColorProperty = BP.Make<SearchBar>(nameof(CancelButtonColor), typeof(Color), Color.Default);
        public ICommand SearchCommand { get => (ICommand)GetValue(SearchCommandProperty); set => SetValue(SearchCommandProperty, value); }
        public object SearchCommandParameter { get => GetValue(SearchCommandParameterProperty); set => SetValue(SearchCommandParameterProperty, value); }
        public Color CancelButtonColor { get => (Color)GetValue(CancelButtonColorProperty); set => SetValue(CancelButtonColorProperty, value); }
        public event EventHandler SearchButtonPressed;

        /// <summary>
        /// The event is raised here even when the element is disabled or CanExecute returns false.
        /// Xamarin.Forms returns early in both cases, so it neither executes the command nor raises
        /// SearchButtonPressed.
        /// </summary>
        public void OnSearchButtonPressed()
        {
            var p = SearchCommandParameter;
            if (SearchCommand?.CanExecute(p) == true) SearchCommand.Execute(p);
            SearchButtonPressed?.Invoke(this, EventArgs.Empty);
        }

        public override void SendTyped(string text) { base.SendTyped(text); OnSearchButtonPressed(); }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BP.Make<Switch>(nameof(IsToggled), typeof(bool), false, BindingMode.TwoWay,
            (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public event EventHandler<ToggledEventArgs> Toggled;
        public void SendToggle() { if (IsEnabled) IsToggled = !IsToggled; }
    }

    public class Picker : View, IItemsHost
    {
        public static readonly BindableProperty TitleProperty = BP.Make<Picker>(nameof(Title), typeof(string));
        public static readonly BindableProperty TextColorProperty = BP.Make<Picker>(nameof(TextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BP.Make<Picker>(nameof(FontSize), typeof(double), 14.0);
        public static readonly BindableProperty ItemsSourceProperty = BP.Make<Picker>(nameof(ItemsSource), typeof(IList), null, BindingMode.OneWay,
            (b, o, n) => ((Picker)b).SourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));
        public static readonly BindableProperty SelectedIndexProperty = BP.Make<Picker>(nameof(SelectedIndex), typeof(int), -1, BindingMode.TwoWay,
            (b, o, n) => ((Picker)b).IndexChanged());
        public static readonly BindableProperty SelectedItemProperty = BP.Make<Picker>(nameof(SelectedItem), typeof(object), null, BindingMode.TwoWay,
            (b, o, n) => ((Picker)b).ItemChanged(n));
        readonly ObservableCollection<string> _items = new ObservableCollection<string>();
        BindingBase _display;

        public Picker() { _items.CollectionChanged += (s, e) => { if (ItemsSource == null) IndexChanged(); }; }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        /// <summary>
        /// Items stays writable while ItemsSource is set, and Refill overwrites it. Xamarin.Forms
        /// throws InvalidOperationException when Items is changed while ItemsSource is set.
        /// </summary>
        public IList<string> Items => _items;
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public BindingBase ItemDisplayBinding { get => _display; set { _display = value; Refill(); } }
        public event EventHandler SelectedIndexChanged;

        void SourceChanged(INotifyCollectionChanged o, INotifyCollectionChanged n)
        {
            if (o != null) o.CollectionChanged -= OnSource;
            if (n != null) n.CollectionChanged += OnSource;
            Refill();
        }

        void OnSource(object s, NotifyCollectionChangedEventArgs e) => Refill();

        void Refill()
        {
            if (ItemsSource == null) return;
            _items.Clear();
            foreach (var i in ItemsSource) _items.Add(Display(i));
            var idx = SelectedItem == null ? -1 : ItemsSource.IndexOf(SelectedItem);
            SelectedIndex = idx;
        }

        string Display(object item)
        {
            if (item == null) return null;
            if (_display is Binding b && !string.IsNullOrEmpty(b.Path) && b.Path != ".")
            {
                object cur = item;
                foreach (var part in b.Path.Split('.')) if (cur == null || !Reflect.TryGetPart(cur, part, out cur)) return item.ToString();
                return cur?.ToString();
            }
            return item.ToString();
        }

        void IndexChanged()
        {
            int i = SelectedIndex, n = ItemsSource?.Count ?? _items.Count;
            // The index is corrected only after it is stored. For example, setting 10 with 3 items
            // first stores 10 and raises its change events, then sets 2. Values below -1 are kept
            // as given and select nothing. Xamarin.Forms coerces the index into the range -1 to
            // count-1 before storing it.
            if (i >= n) { SelectedIndex = n - 1; return; }
            SelectedItem = i < 0 ? null : ItemsSource != null ? ItemsSource[i] : _items[i];
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        void ItemChanged(object item)
        {
            var i = item == null ? -1 : ItemsSource != null ? ItemsSource.IndexOf(item) : _items.IndexOf(item as string);
            SelectedIndex = i;
        }

        IReadOnlyList<object> IItemsHost.Items => (ItemsSource?.Cast<object>() ?? _items).ToList();
        IReadOnlyList<BindableObject> IItemsHost.ItemViews => Array.Empty<BindableObject>();
        void IItemsHost.Select(int index) { if (IsEnabled) SelectedIndex = index; }
    }
}
