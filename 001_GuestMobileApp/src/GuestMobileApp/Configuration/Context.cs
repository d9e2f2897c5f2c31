/*
 * Holds one Autofac container, built once from the service and view-model modules plus an optional
 * platform module, and resolves services from it for the rest of the app.
 */
using Autofac;

namespace GuestMobileApp.Configuration
{
    /// <summary>
    /// The app's container: the shared registrations plus the platform module the head hands in.
    /// </summary>
    public static class Context
    {
        private static IContainer container;

        public static void Init(Module platformModule = null)
        {
            // A second Init is ignored, so a platform module passed on a later call is never
            // registered.
            if (container != null)
            {
                return;
            }

            var builder = new ContainerBuilder();
            builder.RegisterModule(new ServiceModule());
            builder.RegisterModule(new ModelViewModule());
            if (platformModule != null)
            {
                builder.RegisterModule(platformModule);
            }
            container = builder.Build();
        }

        public static bool IsInitialized() => container != null;

        /// <summary>
        /// Before Init the container is null and this call fails; IsInitialized lets callers check
        /// first.
        /// </summary>
        public static T Resolve<T>() => container.Resolve<T>();

        public static T ResolveNamed<T>(string name) => container.ResolveNamed<T>(name);
    }
}
