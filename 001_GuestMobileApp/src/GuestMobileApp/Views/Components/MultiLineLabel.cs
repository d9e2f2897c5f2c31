/*
 * Label subclass that adds a bindable integer Lines property, which defaults to 1 and binds
 * two-way unless a binding says otherwise.
 */
using Xamarin.Forms;

namespace GuestMobileApp.Views.Components
{
    public class MultiLineLabel : Label
    {
        public static readonly BindableProperty LinesProperty =
           BindableProperty.Create(propertyName: "Lines",
                               returnType: typeof(int),
                               declaringType: typeof(MultiLineLabel),
                               defaultValue: 1,
                               defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Goes through GetValue and SetValue so that bindings, styles and code all share one
        /// stored value.
        /// </summary>
        public int Lines
        {
            get => (int)GetValue(LinesProperty);
            set => SetValue(LinesProperty, value);
        }
    }
}
