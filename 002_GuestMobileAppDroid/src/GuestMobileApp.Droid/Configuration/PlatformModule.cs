/*
 * Autofac module that registers the Android implementations of the app's platform interfaces
 * around the Android Context passed to its constructor, most of them as singletons. Types
 * registered with RegisterType get their constructor arguments from the container, so AlertUtil
 * receives the IPopupUtil, and PopupUtil and AndroidAccessibility receive this same Context.
 * Lambda registrations build their objects directly. The two disk caches resolve IConfiguration
 * only when first requested and place their folders under the app's cache directory.
 */
using Android.Content;
using Android.Locations;
using Autofac;
using CarouselView.FormsPlugin.Android;
using CarouselView.FormsPlugin.Abstractions;
using FFImageLoading.Forms;
using FFImageLoading.Forms.Platform;
using GuestMobileApp.Configuration;
using GuestMobileApp.Droid.LocalSettings;
using GuestMobileApp.Droid.Manager;
using GuestMobileApp.Droid.Net;
using GuestMobileApp.Droid.Services;
using GuestMobileApp.Droid.Util;
using GuestMobileApp.LocalSettings;
using GuestMobileApp.Manager;
using GuestMobileApp.Net;
using GuestMobileApp.Util;
using System.Reflection;
using Xamarin.Forms;
using Context = Android.Content.Context;

namespace GuestMobileApp.Droid.Configuration
{
    public class PlatformModule : Autofac.Module
    {
        /// <summary>
        /// Captured at construction and handed out as the container's only Context; PopupUtil casts
        /// it to an Activity, so it should be one.
        /// </summary>
        protected readonly Context context;

        public PlatformModule(Context context)
        {
            this.context = context;
        }

        protected override void Load(ContainerBuilder builder)
        {
            var carouselassembly = typeof(CarouselView.FormsPlugin.Android.CarouselViewRenderer).GetTypeInfo().Assembly;
            var imageloadingassembly = typeof(CachedImage).GetTypeInfo().Assembly;
            var imageloadingplatformassembly = typeof(CachedImageRenderer).GetTypeInfo().Assembly;
            var carouselViewAbstractions = typeof(CarouselViewControl).GetTypeInfo().Assembly;
            // Platform Specific
            builder.Register(c => context).As<Context>().SingleInstance();
            builder.RegisterType<AlertUtil>().As<IAlertUtil>().SingleInstance();
            builder.Register(c => new ImageCacheManager()).As<GuestMobileApp.Manager.IImageCacheManager>().SingleInstance();
            builder.Register(c => new DroidInfo(context)).As<IPlatformInfo>().SingleInstance();
            builder.RegisterType<AndroidKeychain>().As<IKeychain>().SingleInstance();
            builder.RegisterType<StorageManager>().As<IStorageManager>().SingleInstance();
            // Legacy
            builder.Register(c => new NotificationManager()).As<INotificationManager>().SingleInstance();
            builder.RegisterType<PopupUtil>().As<IPopupUtil>().SingleInstance();
            builder.Register(c => new DateUtil()).As<IDateUtil>().SingleInstance();
            // As a singleton built on first resolve, the location manager's constructor, which
            // starts updates or asks for permissions, runs once at that moment.
            builder.Register(c => new AndroidLocationManager()).As<GuestMobileApp.Manager.ILocationManager>().SingleInstance();
            builder.Register(c => new NetworkConnection()).As<INetworkConnection>().SingleInstance();
            builder.Register(c => new EncryptionUtil()).As<IEncryptionUtil>().SingleInstance();
            builder.Register(c => new BrowserUtil()).As<IBrowserUtil>().SingleInstance();
            builder.Register(c => new GoogleAnalyticsService()).As<IGoogleAnalyticsService>().SingleInstance();
            builder.Register(c => new FirebaseAnalyticsService()).As<IFirebaseAnalyticsService>().SingleInstance();
            builder.Register(c => new KeyboardService()).As<IKeyboardService>().SingleInstance();
            builder.RegisterType<MigrationService>().SingleInstance();
            builder.Register(c =>
            {
                var configuration = c.Resolve<IConfiguration>();
                var cacheDir = context.CacheDir.AbsolutePath;
                // For example, a cache directory /data/cache with CmsContentCache "cms" gives
                // /data/cache/cms; the size limit also comes from IConfiguration.
                var cmsCacheDir = System.IO.Path.Combine(cacheDir, configuration.CmsContentCache);
                return new ObjectDiskCache(cmsCacheDir, configuration.CmsContentCacheSize);
            }).As<IObjectDiskCache>().SingleInstance();
            builder.Register(c =>
            {
                var configuration = c.Resolve<IConfiguration>();
                var cacheDir = context.CacheDir.AbsolutePath;
                var imageCacheDir = System.IO.Path.Combine(cacheDir, configuration.CmsImageCache);
                // Registered by name and without SingleInstance, so each resolve of cmsImageCache
                // builds a new DiskCache over the same folder.
                return new DiskCache(imageCacheDir, configuration.CmsImageCacheSize);
            }).Named<IDiskCache>("cmsImageCache");
            builder.RegisterType<AndroidAccessibility>().As<IAccessibility>().SingleInstance();
            
            // Exposes the Forms global messaging center through its interface so every consumer
            // shares one instance.
            builder.Register(c => MessagingCenter.Instance).As<IMessagingCenter>().SingleInstance();
            builder.RegisterType<MessageManager>().As<MessageManager>().SingleInstance();
        }
    }
}
