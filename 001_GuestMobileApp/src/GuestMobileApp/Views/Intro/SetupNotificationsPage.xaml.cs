/*
 * Notification setup page: it loads its XAML, binds a view model that receives the page itself,
 * logs a screen view on each appearance, and can set both buttons' corner radius.
 */
using Xamarin.Forms;

using GuestMobileApp.ViewModels.Intro;

namespace GuestMobileApp.Views.Intro
{
  public partial class SetupNotificationsPage : ContentPage
  {
    public SetupNotificationsPage()
    {
      InitializeComponent();

      BindingContext = new SetupNotificationsViewModel(this);
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();

      Configuration.AnalyticsConnect.LogAppScreen(this);
    }

    /// <summary>
    /// The XAML buttons are only created by InitializeComponent, so this must not run before
    /// construction finishes.
    /// </summary>
    internal void ResetCornerRadius(int cr)
    {
      womensButton.CornerRadius = cr;
      mensButton.CornerRadius = cr;
    }
  }
}
