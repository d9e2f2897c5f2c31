/*
 * Gives the App class three shared managers and services, taken from the dependency container when
 * the class is first used, and a method that loads App's XAML.
 */
using Autofac;
using GuestMobileApp.Api;
using GuestMobileApp.Manager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GuestMobileApp
{
    public partial class App : Application
    {
        /// <summary>
        /// These initializers call Context.Resolve, so Context.Init must have run before App is
        /// first touched; until then the container is null and the resolve fails.
        /// </summary>
        private static readonly PreferenceManager preferenceManager = Configuration.Context.Resolve<PreferenceManager>();
        private static readonly MessageManager messageManager = Configuration.Context.Resolve<MessageManager>();
        private static readonly ProductSearchService productSearchService = Configuration.Context.Resolve<ProductSearchService>();

        private void __InitComponentRuntime()
        {
            this.LoadFromXaml(typeof(App));
        }
    }
}
