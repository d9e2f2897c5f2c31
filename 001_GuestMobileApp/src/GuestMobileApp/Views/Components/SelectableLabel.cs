/*
 * Declares the bindable values for selectable text: the text, a font name, a size that defaults to
 * 17, a colour that defaults to Color.Tomato and a hex colour string that defaults to empty. The
 * class has no drawing or layout code of its own and only holds these values.
 */
using Xamarin.Forms;

namespace GuestMobileApp.Views.Components
{
    /// <summary>
    /// Text the user can select and copy; the platform renderer draws it with the named font asset.
    /// </summary>
    public class SelectableLabel : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SelectableLabel));
        public static readonly BindableProperty FontProperty = BindableProperty.Create(nameof(Font), typeof(string), typeof(SelectableLabel));
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(double), typeof(SelectableLabel), 17d);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(SelectableLabel), Color.Tomato);
        /// <summary>
        /// ColorFromHex and Color are separate properties; nothing in this class chooses between
        /// them.
        /// </summary>
        public static readonly BindableProperty ColorFromHexProperty = BindableProperty.Create(nameof(ColorFromHex), typeof(string), typeof(SelectableLabel), "");

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Font { get => (string)GetValue(FontProperty); set => SetValue(FontProperty, value); }
        public double Size { get => (double)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public string ColorFromHex { get => (string)GetValue(ColorFromHexProperty); set => SetValue(ColorFromHexProperty, value); }
    }
}
