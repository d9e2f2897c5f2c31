/*
 * Android activity that shows one Forms page as a popup. OnCreate builds the page by reflection
 * from the title, assembly, class and optional args extras, registers itself as PopupUtil.Popup
 * and loads a PopupApp around the page with the main app's resources. The main application is
 * captured first and put back as Application.Current on every resume.
 */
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
        private Xamarin.Forms.Application app;

        private PopupUtil PopupUtil => GuestMobileApp.Configuration.Context.Resolve<IPopupUtil>() as PopupUtil;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var extras = Intent.Extras;
            Title = extras.GetString("title");
            var pageType = Assembly.Load(extras.GetString("assembly")).GetType(extras.GetString("class"));
            // The args extra becomes the constructor arguments, so the page type needs a public
            // constructor taking that many strings; without args its parameterless constructor is
            // used, and a type that is not a ContentPage fails the cast.
            var page = (ContentPage)Activator.CreateInstance(pageType, (object[])extras.GetStringArray("args") ?? Array.Empty<object>());

            app = Xamarin.Forms.Application.Current;

            PopupUtil.Popup = this;
            LoadApplication(new PopupApp(page) { Resources = app.Resources });
        }

        // The popup shows a page of the app, which stays Application.Current.
        protected override void OnResume()
        {
            base.OnResume();
            Xamarin.Forms.Application.Current = app;
        }

        protected override void OnDestroy()
        {
            // Another popup may already have taken Popup; clearing it only when it still points
            // here leaves that one registered.
            if (PopupUtil.Popup == this)
            {
                PopupUtil.Popup = null;
            }
            base.OnDestroy();
        }
    }
}
