/*
 * Backs a store details screen: the store's hours, a call action, map directions and closing the
 * modal. If no store is passed in, the saved preferred store is shown at once and then replaced by
 * fresh data from the store service, which is also saved back. Call and directions share an IsBusy
 * flag that disables both commands while either runs. The hours view is rebuilt as a new grid
 * whenever the store changes.
 */
using System;
using System.Threading.Tasks;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.Util; 
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Xamarin.Essentials;

namespace GuestMobileApp.ViewModels.Stores
{
    public class StoreInfoViewModel : BaseViewModel
    {
        private readonly Page Page;

        private readonly StoreService storeService = Context.Resolve<StoreService>();
        private readonly PreferenceManager preferenceManager = Context.Resolve<PreferenceManager>();

        private Store store;
        public Store Store
        {
            get => store;
            set
            {
                // HoursContent is built from the store, so a new store re-raises it.
                if (SetProperty(ref store, value))
                {
                    OnPropertyChanged(nameof(HoursContent));
                }
            }
        }
        
        private bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if (SetProperty(ref isBusy, value))
                {
                    // Both commands are disabled while either action runs.
                    CallCommand.ChangeCanExecute();
                    DidTapDirections.ChangeCanExecute();
                }
            }
        }
        
        public Command CallCommand { get; private set; }
        public Command DidTapDirections { get; private set; }
        public Command CloseCommand { get; private set; }
        
        public StoreInfoViewModel(Store store, Page page)
        {
            Page = page;
          
            // The load runs asynchronously, and the Store and HoursContent notifications update
            // the view when it finishes.
            if (store == null)
            {
                // Needs forget to not guaranteed to run on UI thread
                SetAndRefreshPreferenceManagerStore().ForgetOrThrow();
            }
            else
            {
                Store = store;
            }
           
            CloseCommand = new Command(ExitModal);
            
            CallCommand = new Command(async () => { await CallStore(); }, () => !IsBusy);
            DidTapDirections = new Command(async () => { await OpenDirections(); }, () => !IsBusy);
        }

        public async Task CallStore()
        {
            IsBusy = true;

            // Any exception from opening the dialer is swallowed, so IsBusy is still reset below.
            try
            {
                PhoneDialer.Open(Store.Phone);
            }
            catch (Exception)
            {
                // Other error has occurred.
            }

            // Keeps both commands disabled for at least 100 ms, so a quick double tap does not
            // trigger the action twice.
            await Task.Delay(100);

            IsBusy = false;
        }

        public async Task OpenDirections()
        {
            IsBusy = true;

            // With no store, no location or an unrecognised platform, nothing opens, but the busy
            // flag still cycles.
            if (Store != null && Store.Location != null)
            {
                // Both URIs carry latitude and longitude plus a query made of a fixed prefix and
                // the mall name. The query is URL-encoded so spaces and symbols in the name don't
                // break the URI.
                if (Device.RuntimePlatform == "iOS")
                {
                    Device.OpenUri(new Uri(
                        $"http://maps.apple.com/?ll={Store.Location.Lat},{Store.Location.Lon}&q={System.Net.WebUtility.UrlEncode("Northwind " + Store.MallName)}"));
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    Device.OpenUri(new Uri(
                        $"geo:{Store.Location.Lat},{Store.Location.Lon}?q={System.Net.WebUtility.UrlEncode("Northwind " + Store.MallName)}"));
                }
            }

            await Task.Delay(100);

            IsBusy = false;
        }

        public async Task SetAndRefreshPreferenceManagerStore()
        {
            // The saved store is shown immediately and its number is used for the lookup. If the
            // lookup fails, the saved store stays on screen.
            Store = preferenceManager.GetStore();

            var response = await storeService.Find(Store.StoreNumber);
            if (response.IsSuccess)
            {
                // Saved back so later reads of the preferred store return the refreshed data.
                Store = response.Data;

                // Needs forget to not guarantee to run on UI thread
                preferenceManager.SetStore(response.Data).ForgetOrThrow();
            }
        }

        /// <summary>
        /// A new view tree is built on every read; with no store, an empty view is returned.
        /// </summary>
        public View HoursContent
        {
            get
            {
                if (store == null)
                {
                    return new ContentView();
                }
                // Eight auto rows: row 0 holds the header, rows 1 to 6 Monday to Saturday, and row
                // 7 Sunday.
                var hoursList = new Grid
                {
                    RowSpacing = 4,
                    Padding = 2,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions = 
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                };
                hoursList.Children.Add(new Label {Text = "Hours of Operation:", FontAttributes = FontAttributes.Bold}, 0 ,0);
                Grid.SetColumnSpan(hoursList.Children[0], 2);
                int i = 0;
                // DayOfWeek values start with Sunday (0). Skipping i == 0 puts Monday at row 1
                // through Saturday at row 6 and leaves i at 7, so Sunday goes last.
                foreach (var dayOfWeek in Enum.GetValues(typeof(DayOfWeek)))
                {
                    if (i != 0)
                    {
                        hoursList.Children.Add(new Label()
                        {
                            Text = dayOfWeek.ToString(),
                            Margin = new Thickness(0, 0, 10, 0),
                        }, 0, i);
                        // If StoreHours is null, the hours label gets null text.
                        hoursList.Children.Add(new Label() { Text = Store.StoreHours?.GetDailyHours((DayOfWeek)dayOfWeek).ToString() }, 1, i);
                    }
                    i++;
                }

                hoursList.Children.Add(new Label()
                {
                    Text = DayOfWeek.Sunday.ToString(),
                    Margin = new Thickness(0, 0, 10, 0)
                }, 0, i);
                hoursList.Children.Add(new Label() { Text = Store.StoreHours?.GetDailyHours(DayOfWeek.Sunday).ToString() }, 1, i);

                // A holiday note adds rows 8 and 9: a blank spacer, then bold text spanning both
                // columns.
                if (!String.IsNullOrEmpty(store.HolidayHours))
                {
                    hoursList.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    hoursList.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    hoursList.Children.Add(new Label { Text = " " }, 0, i + 1);
                    var holidayHoursLabel = new Label() { Text = store.HolidayHours, FontAttributes = FontAttributes.Bold };
                    hoursList.Children.Add(holidayHoursLabel, 0, i + 2);
                    Grid.SetColumnSpan(holidayHoursLabel, 2);
                }
                return new Frame()
                {
                    Content = new ScrollView()
                    {
                        Content = hoursList
                    },
                    Style = (Style)Application.Current.Resources["cards_background"],
                    HasShadow = false,
                    Padding = 0
                };
            }
        }

        private void ExitModal()
        {
            // The pop is not awaited, so ExitModal returns before the modal has closed.
            Page.Navigation.PopModalAsync();
        }
    }
}
