/*
 * Autofac module registering StoreFavoritesViewModel and SizeFiltersViewModel as single instances,
 * so every resolution from the container returns one shared object of each.
 */
using Autofac;
using GuestMobileApp.LocalSettings;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Util;
using GuestMobileApp.ViewModels;
using GuestMobileApp.ViewModels.ProductBrowse;

namespace GuestMobileApp.Configuration
{
    public class ModelViewModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<StoreFavoritesViewModel>().SingleInstance();
            builder.RegisterType<SizeFiltersViewModel>().SingleInstance();
        }


    }
}
