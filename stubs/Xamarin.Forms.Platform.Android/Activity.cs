// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, ExportRendererAttribute and FormsAppCompatActivity (app lifecycle).
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        internal static Context Context { get; private set; }

        // As Xamarin's Init does, registers the renderers the app assembly exports.
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity ?? throw new ArgumentNullException(nameof(activity));
            RendererRegistry.Register(activity.GetType().Assembly);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target) { Handler = handler; Target = target; }
        public Type Handler { get; }
        public Type Target { get; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    // The Forms app of this activity. Its start is sent when the activity first resumes (Android's OnStart comes
    // just before); OnPause sends sleep, a later OnResume sends resume. On every resume (e.g. after an activity
    // started on top of it finished) this activity's app becomes Application.Current again.
    public class FormsAppCompatActivity : Activity
    {
        bool started, paused;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        public Xamarin.Forms.Application FormsApplication { get; private set; }
        public Page MainPage => FormsApplication?.MainPage;

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            FormsApplication = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.Current = application;
            started = false;
        }

        protected override void OnResume()
        {
            base.OnResume();
            var app = FormsApplication;
            if (app == null) return;
            Xamarin.Forms.Application.Current = app;
            if (!started) { started = true; DeviceHost.Start(app); }
            else if (paused) app.SendResume();
            paused = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (!started || paused) return;
            paused = true;
            FormsApplication.SendSleep();
        }
    }
}
