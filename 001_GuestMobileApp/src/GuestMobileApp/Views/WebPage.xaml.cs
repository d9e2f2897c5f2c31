/*
 * Shows a URL in a web view and can send navigations away from that starting URL to the device's
 * external handler instead. The constructor stores the URL, the link mode and an analytics name.
 * It also applies a named style from the application resources. The navigating handler compares
 * each request with the stored URL, and each appearance logs the screen under the optional
 * override.
 */
using Microsoft.AppCenter.Analytics;
using System;
using System.Security;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebPage : ContentPage
    {
        bool OpensLinkExternally;
        private string Url;
        string AnalyticsOverride;
        
        public WebPage(string url, string title="", bool opensLinkExternally=false, string style = null, string analyticsOverride = null)
        {
            InitializeComponent();
            Title = title;
            BindingContext = new ViewModels.WebViewModel(url);
            Url = url;
            OpensLinkExternally = opensLinkExternally;
            AnalyticsOverride = analyticsOverride;

            var resources = Application.Current.Resources;
            // A null or unknown style key leaves the default style rather than failing on lookup.
            if (style != null && resources.ContainsKey(style))
            {
                this.Style = (Style)Application.Current.Resources[style];
            }

        }
        void WebOnNavigating(System.Object sender, WebNavigatingEventArgs e)
        {
            if (OpensLinkExternally && e.Url != Url && Uri.IsWellFormedUriString(e.Url, UriKind.Absolute))
            {
                try
                {
                    Device.OpenUri(new Uri(e.Url));
                    // Cancel is set only after OpenUri returns. If OpenUri throws, the navigation
                    // continues inside the web view and only an analytics event records the
                    // failure.
                    e.Cancel = true;
                }
                catch (Exception)
                {
                    Analytics.TrackEvent("Error opening url in external link");
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Configuration.AnalyticsConnect.LogAppScreen(this, AnalyticsOverride);
        }
    }
}
