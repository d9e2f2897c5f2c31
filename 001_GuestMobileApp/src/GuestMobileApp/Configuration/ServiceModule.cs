/*
 * Registers the shared services in the Autofac container: the configuration, a response handler,
 * one Service wrapping a single HttpClient, one client object per backend API, the CMS and image
 * services and the preference managers. Each API client is built from the shared Service plus the
 * base URL that its configuration property gives, so all clients send through that one HttpClient.
 * Apart from the IPreferenceStorageManager alias, every registration is a single instance, created
 * on first resolve.
 */
using System;
using System.Net.Http;
using Autofac;
using GuestMobileApp.Api;
using GuestMobileApp.Cms;
using GuestMobileApp.LocalSettings;
using GuestMobileApp.Manager;
using GuestMobileApp.Net;
using GuestMobileApp.Util;

namespace GuestMobileApp.Configuration
{
    public class ServiceModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<AppConfiguration>().As<IConfiguration>().SingleInstance();
            builder.RegisterType<ServiceResponseHandler>().As<IServiceResponseHandler>().SingleInstance();
            // The timeout is ConnectionTimeout read as milliseconds, so 30000 gives 30 seconds;
            // because Service is a single instance, this one HttpClient serves every client below.
            builder.Register(c => new Service(
                new HttpClient { Timeout = TimeSpan.FromMilliseconds(c.Resolve<IConfiguration>().ConnectionTimeout) },
                c.Resolve<IServiceResponseHandler>())).SingleInstance();

            RegisterClient(builder, (s, c) => new GuestService(s, c.GuestApiUrl));
            RegisterClient(builder, (s, c) => new CustomerService(s, c.GuestApiUrl));
            RegisterClient(builder, (s, c) => new LoginService(s, c.GuestApiUrl));
            RegisterClient(builder, (s, c) => new FavoriteService(s, c.GuestApiUrl));
            RegisterClient(builder, (s, c) => new PreferenceService(s, c.GuestApiUrl));
            RegisterClient(builder, (s, c) => new SettingService(s, c.GuestApiUrl));
            RegisterClient(builder, (s, c) => new ProductService(s, c.ProductApiUrl));
            RegisterClient(builder, (s, c) => new ProductSearchService(s, c.ProductApiUrl));
            RegisterClient(builder, (s, c) => new ReservationService(s, c.ReservationApiUrl));
            RegisterClient(builder, (s, c) => new StoreService(s, c.StoreApiUrl));
            RegisterClient(builder, (s, c) => new NotificationService(s, c.NotificationApiUrl));
            RegisterClient(builder, (s, c) => new PromotionService(s, c.PromotionApiUrl));
            // Registered by hand because it also needs popup and alert helpers; IPopupUtil and
            // IAlertUtil are not registered in this module, so resolving LoyaltyService needs a
            // module that supplies them.
            builder.Register(c => new LoyaltyService(c.Resolve<Service>(), c.Resolve<IConfiguration>().GuestApiUrl, c.Resolve<IPopupUtil>(), c.Resolve<IAlertUtil>())).SingleInstance();
            // Takes the disk cache registered under the name "cmsImageCache"; neither that named
            // cache nor IObjectDiskCache is registered in this module.
            builder.Register(c => new CmsService(c.Resolve<Service>(), c.Resolve<IObjectDiskCache>(), c.ResolveNamed<IDiskCache>("cmsImageCache"), c.Resolve<IConfiguration>().CmsUrl)).SingleInstance();
            builder.RegisterType<ImageService>().SingleInstance();

            // Each preference manager gets the storage manager, its own API client and its own
            // pair of key strings.
            builder.Register(c => new GuestPreferenceManager(c.Resolve<IStorageManager>(), c.Resolve<GuestService>(), "guestPreferences", "guestEnabledPreferences")).SingleInstance();
            builder.Register(c => new CustomerPreferenceManager(c.Resolve<IStorageManager>(), c.Resolve<CustomerService>(), "customerPreferences", "customerEnabledPreferences")).SingleInstance();
            // Resolving IPreferenceStorageManager gives the guest manager, not the customer one;
            // this alias is not marked SingleInstance, but it returns the single
            // GuestPreferenceManager, so the same object comes back each time.
            builder.Register(c => c.Resolve<GuestPreferenceManager>()).As<IPreferenceStorageManager>();
            builder.RegisterType<PreferenceManager>().SingleInstance();
        }

        /// <summary>
        /// The factory receives the shared Service and IConfiguration, and the client it builds is
        /// registered as a single instance under its own type, e.g. resolved as
        /// Resolve&lt;GuestService&gt;().
        /// </summary>
        private static void RegisterClient<T>(ContainerBuilder builder, Func<Service, IConfiguration, T> create)
        {
            builder.Register(c => create(c.Resolve<Service>(), c.Resolve<IConfiguration>())).SingleInstance();
        }
    }
}
