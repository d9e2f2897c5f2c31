/*
 * Plain data holder pairing an image source string with an accessibility name, set together at
 * construction and still changeable through public setters.
 */
using System;

namespace GuestMobileApp.Views.ProductDetail
{
    public class ProductDetailImage
    {
        private System.String src;

        public System.String Src
        {
            get { return src; }
            set { src = value; }
        }

        private System.String accessibilityName;

        public System.String AccessibilityName
        {
            get { return accessibilityName; }
            set { accessibilityName = value; }
        }

        /// <summary>
        /// No checks here: null or empty strings are stored exactly as given.
        /// </summary>
        public ProductDetailImage(string src, string accessibilityName)
        {
            this.Src = src;
            this.AccessibilityName = accessibilityName;
        }
    }
}
