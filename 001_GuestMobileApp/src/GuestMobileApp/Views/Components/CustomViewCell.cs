/*
 * Adds two bindable properties to a view cell: a background colour for the selected row, left at
 * Color.Default unless set, and a switch for the selection highlight that starts on. The class
 * only stores them and does not read them itself.
 */
using Xamarin.Forms;

namespace GuestMobileApp.Views.Components
{
    /// <summary>
    /// A view cell with its own selection colour, or none.
    /// </summary>
    public class CustomViewCell : ViewCell
    {
        public static readonly BindableProperty SelectedItemBackgroundColorProperty = BindableProperty.Create(nameof(SelectedItemBackgroundColor), typeof(Color), typeof(CustomViewCell), Color.Default);
        public static readonly BindableProperty IsSelectionHighlightEnabledProperty = BindableProperty.Create(nameof(IsSelectionHighlightEnabled), typeof(bool), typeof(CustomViewCell), true);

        public Color SelectedItemBackgroundColor { get => (Color)GetValue(SelectedItemBackgroundColorProperty); set => SetValue(SelectedItemBackgroundColorProperty, value); }
        public bool IsSelectionHighlightEnabled { get => (bool)GetValue(IsSelectionHighlightEnabledProperty); set => SetValue(IsSelectionHighlightEnabledProperty, value); }
    }
}
