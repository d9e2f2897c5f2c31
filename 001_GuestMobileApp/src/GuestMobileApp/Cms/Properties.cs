/*
 * Defines attached properties that let bindings or XAML set CMS button and button-container styles
 * on Xamarin.Forms views. Each change callback turns the new value into a Style from the
 * application's resources and assigns it to the target.
 */
using Xamarin.Forms;

namespace GuestMobileApp.Cms
{
	public static class Properties
	{
		public static readonly BindableProperty ButtonStyleProperty =
			BindableProperty.CreateAttached("ButtonStyle", typeof(ButtonStyle), typeof(Button), default(ButtonStyle), BindingMode.OneWay, null, OnButtonStyleChanged);

		/// <summary>
		/// Only Buttons are styled. A null value gives White Solid, unlike ButtonStyle's own
		/// fallback of White Transparent for an unknown name.
		/// </summary>
		static void OnButtonStyleChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var button = bindable as Button;

			var buttonStyle = newValue as ButtonStyle;

			if (button == null)
			{
				return;
			}

			if (buttonStyle == null)
			{
				button.Style = ButtonStyle.WhiteSolid.Style;
			}
			else
			{
				button.Style = buttonStyle.Style;
			}
		}

        public static readonly BindableProperty ButtonContainerStyleProperty =
			BindableProperty.CreateAttached("ButtonContainerStyle", typeof(ButtonContainerStyle), typeof(View), default(ButtonContainerStyle), BindingMode.OneWay, null, OnButtonContainerStyleChanged);

		/// <summary>
		/// Works on any View. A null value gives the black semitransparent style, the same result
		/// as an unknown name.
		/// </summary>
		static void OnButtonContainerStyleChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var view = bindable as View;

			var buttonContainerStyle = newValue as ButtonContainerStyle;

			if (view == null)
			{
				return;
			}

			if (buttonContainerStyle == null)
			{
				view.Style = ButtonContainerStyle.BlackSemitransparent.Style;
			}
			else
			{
				view.Style = buttonContainerStyle.Style;   
			}
		}
	}
}
