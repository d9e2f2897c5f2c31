/*
 * Shows a price in one of three layouts: the original price alone, a was/is pair for a sale, or a
 * sale price with an after-event note. The choice depends on SalePrice and EventPricing. A change
 * to OriginalPrice, SalePrice or EventPricing reruns UpdatePriceStyling, which rebuilds
 * visibility, text and the accessible name from all three values. PricingLabelStyle instead copies
 * four styles from the application resources into this view's resources under the keys price,
 * wasPrice, isPrice and afterPrice.
 */
using System;
using GuestMobileApp.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PricingLabel : ContentView
    {

        public PricingLabel()
        {
            InitializeComponent();
            // Makes the whole control one accessible element, whose spoken name is set in
            // UpdatePriceStyling.
            AutomationProperties.SetIsInAccessibleTree(this, true);
        }

        /// <summary>
        /// Bindable property callbacks run only when the value changes, so the default None loads
        /// no styles until another value is set.
        /// </summary>
        public static readonly BindableProperty PricingLabelStyleProperty = BindableProperty.Create(
            propertyName: "PricingLabelStyle",
            returnType: typeof(PricingLabelStyle),
            declaringType: typeof(PricingLabel),
            defaultValue: PricingLabelStyle.None,
            propertyChanged: OnPricingLabelStyleChanged
            );

        public static readonly BindableProperty OriginalPriceProperty = BindableProperty.Create(
            propertyName: "OriginalPrice",
            returnType: typeof(string),
            declaringType: typeof(PricingLabel),
            defaultValue: string.Empty,
            propertyChanged:OnPricingChanged
            );

        /// <summary>
        /// Null is the default and means no sale; whitespace-only text is treated the same way in
        /// UpdatePriceStyling.
        /// </summary>
        public static readonly BindableProperty SalePriceProperty = BindableProperty.Create(
            propertyName: "SalePrice",
            returnType: typeof(string),
            declaringType: typeof(PricingLabel),
            defaultValue: null,
            propertyChanged: OnPricingChanged
            );

        public static readonly BindableProperty EventPricingProperty = BindableProperty.Create(
            propertyName: "EventPricing",
            returnType: typeof(bool),
            declaringType: typeof(PricingLabel),
            defaultValue: false,
            propertyChanged: OnPricingChanged
            );

        private static void OnPricingLabelStyleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if(newValue == null)
            {
                return;
            }
            if(bindable is PricingLabel pricingLabel && newValue is PricingLabelStyle labelStyle)
            {
                // The lowercased enum member name is appended to each key prefix, so every member
                // needs four matching application styles; a missing key makes the
                // ResourceDictionary indexer throw.
                string labelStyleString = Enum.GetName(typeof(PricingLabelStyle), labelStyle).ToLower();
                pricingLabel.Resources["price"] = (Style)Application.Current.Resources["lbl_price_" + labelStyleString];
                pricingLabel.Resources["wasPrice"] = (Style)Application.Current.Resources["lbl_was_price_" + labelStyleString];
                pricingLabel.Resources["isPrice"] = (Style)Application.Current.Resources["lbl_is_price_" + labelStyleString];
                pricingLabel.Resources["afterPrice"] = (Style)Application.Current.Resources["lbl_after_price_" + labelStyleString];
            }
        }

        private static void OnPricingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if(bindable is PricingLabel pricingLabel)
            {
                // Each of the three pricing properties routes here, so the layout is correct
                // whatever order bindings set them in.
                pricingLabel.UpdatePriceStyling();
            }
        }

        private void UpdatePriceStyling()
        {
            // The accessible name comes from the same three values as the visible text, so the two
            // stay in step.
            string accessibilityPriceString = PriceUtil.GenerateAccessibilityPrice(OriginalPrice, SalePrice, EventPricing);
            AutomationProperties.SetName(this, accessibilityPriceString);
            if (!string.IsNullOrWhiteSpace(SalePrice))
            {
                // Event sale: the sale price is the main price and the original price moves into a
                // note. For example, SalePrice "$8" and OriginalPrice "$10" show "$8" and "(After
                // Event $10)".
                if (EventPricing)
                {
                    Price.IsVisible = true;
                    WasPrice.IsVisible = false;
                    IsPrice.IsVisible = false;
                    AfterPrice.IsVisible = true;
                    Price.Text = SalePrice;
                    AfterPrice.Text = "(After Event " + OriginalPrice + ")";
                }
                else
                {
                    // Ordinary sale: the was/is pair is shown. The original price goes into the
                    // WasPriceSpan span, while the sale price is set on the IsPrice label itself.
                    Price.IsVisible = false;
                    WasPrice.IsVisible = true;
                    IsPrice.IsVisible = true;
                    AfterPrice.IsVisible = false;
                    WasPriceSpan.Text = OriginalPrice;
                    IsPrice.Text = SalePrice;
                }
            }
            else
            {
                // No sale: only the original price shows, and EventPricing is ignored.
                Price.IsVisible = true;
                WasPrice.IsVisible = false;
                IsPrice.IsVisible = false;
                AfterPrice.IsVisible = false;
                Price.Text = OriginalPrice;
            }
        }

        public PricingLabelStyle PricingLabelStyle
        {
            get
            {
                return (PricingLabelStyle)GetValue(PricingLabelStyleProperty);
            }
            set
            {
                SetValue(PricingLabelStyleProperty, value);
            }
        }

        public string OriginalPrice
        {
            get
            {
                return (string)GetValue(OriginalPriceProperty);
            }
            set
            {
                SetValue(OriginalPriceProperty, value);
            }
        }

        public string SalePrice
        {
            get
            {
                return (string)GetValue(SalePriceProperty);
            }
            set
            {
                SetValue(SalePriceProperty, value);
            }
        }

        public bool EventPricing
        {
            get
            {
                return (bool)GetValue(EventPricingProperty);
            }
            set
            {
                SetValue(EventPricingProperty, value);
            }
        }
    }
}
