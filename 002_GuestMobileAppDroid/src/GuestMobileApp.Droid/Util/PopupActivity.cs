using System;
using System.Reflection;
using Android.App;
using Android.OS;
using GuestMobileApp.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace GuestMobileApp.Droid.Util
{
    /// <summary>
    /// Hosts the full-screen popup page that PopupUtil.PresentFullscreen names in its extras.
    /// </summary>
    [Activity(Theme = "@style/MyTheme")]
    public class PopupActivity : FormsAppCompatActivity
    {
        private PopupUtil PopupUtil => GuestMobileApp.Configuration.Context.Resolve<IPopupUtil>() as PopupUtil;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var extras = Intent.Extras;
            Title = extras.GetString("title");
            var pageType = Assembly.Load(extras.GetString("assembly")).GetType(extras.GetString("class"));
            var page = (ContentPage)Activator.CreateInstance(pageType, (object[])extras.GetStringArray("args") ?? Array.Empty<object>());

            PopupUtil.Popup = this;
            LoadApplication(new PopupApp(page));
        }

        protected override void OnDestroy()
        {
            if (PopupUtil.Popup == this)
            {
                PopupUtil.Popup = null;
            }
            base.OnDestroy();
        }
    }
}
