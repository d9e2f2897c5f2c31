/*
 * Builds the home screen's menu entries and runs the action behind each one. The constructor
 * appends one MenuOption per entry to the inherited Options, and each entry's Command checks
 * !IsBusy to decide whether it can run. Every handler sets the inherited IsBusy flag, does its
 * work, then clears it. All handlers except the developer one first log a
 * Navigation_TappedMenuItem analytics event with a fixed label. Handlers either push a page onto
 * the injected INavigation or pass a configured URL to Device.OpenUri.
 */
using System;
using System.Threading.Tasks;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Views;
using GuestMobileApp.Views.Menu;
using GuestMobileApp.Views.Promotions;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.Home
{
    public class MainMenuViewModel : MenuViewModel
    {
        /// <summary>
        /// The hosting page supplies this navigation stack, and every page-pushing handler pushes
        /// onto it, so it must not be null for those entries.
        /// </summary>
        private INavigation navigation;
        /// <summary>
        /// Resolved once when the view model is created; it supplies every URL used by the browser
        /// and web-page entries.
        /// </summary>
        private IConfiguration config = Context.Resolve<IConfiguration>();
        
        public MainMenuViewModel(INavigation navigation)
        {
            this.navigation = navigation;

			// Entries are appended in this order. Command takes an Action, so async handlers are
			// wrapped in lambdas and the command does not observe the Task they return.
			// Synchronous handlers are passed as method groups.
			Options.Add(new MenuOption
			{
				Title = "Promotions",
                Details = "Promotions and special offers",
				Command = new Command(async()=> await PushPromotionsPage(),()=>!IsBusy)
			});
            Options.Add(new MenuOption
            {
                Title = "Ixdelia Credit Card",
                Details = "Learn more / manage account",
                Command = new Command(async () => await PushIxdeliaCard(), () => !IsBusy)
            });
            Options.Add(new MenuOption
            {
                Title = "Jobs & Careers",
                Details = "Learn more and find your fit",
                Command = new Command(PushRecruiting, () => !IsBusy)
            });
            Options.Add(new MenuOption
            {
                Title = "Contact Us",
                Details = "For help and support",
                Command = new Command(async () => await PushContactUs(), () => !IsBusy)
            });            
			Options.Add(new MenuOption
			{
				Title = "Buy a Gift Card",
				Details = "The gift that always fits",
				Command = new Command(PushGiftCard, () => !IsBusy)
			});
			Options.Add(new MenuOption
			{
				Title = "Follow Us",
				Details = "Stay connected with Ixdelia",
				Command = new Command(async () => await PushFollowUs(), () => !IsBusy)
			});
			Options.Add(new MenuOption
			{
				Title = "Feedback",
                Details = "Help us improve this App",
				Command = new Command(async () => await PushFeedback(), () => !IsBusy)
			});
			Options.Add(new MenuOption
			{
				Title = "Privacy Policy",
				Details = "Read our privacy policy",
				Command = new Command(PushPrivacyPolicy, () => !IsBusy)
			});
			Options.Add(new MenuOption
			{
				Title = "Terms & Conditions",
				Details = "Read our terms and conditions",
				Command = new Command(async () => await PushTermsAndConditions(), () => !IsBusy)
			});

			Options.Add(new MenuOption
			{
				Title = "Accessibility Statement",
				Details = "Read our accessibility statement",
				Command = new Command(async () => await PushAccessibilityStatement(), () => !IsBusy)
			});

			Options.Add(new MenuOption
			{
				Title = "California - Do Not Sell My Personal Information",
				Details = "Manage how we handle your data",
				Command = new Command(() => PushDoNotSell(), () => !IsBusy)
			});

			Options.Add(new MenuOption
			{
				Title = "Developer",
				Details = "Test and reset the app",
				Command = new Command(async () => await PushDeveloperMenu(), () => !IsBusy)
			});
        }

		public async Task PushPromotionsPage()
		{
			// IsBusy is raised before the awaited push and cleared after it, so every command's
			// !IsBusy check returns false while the page is being pushed.
			IsBusy = true;
			AnalyticsConnect.LogEvent(Event.Navigation_TappedMenuItem, "Promotions");
			await navigation.PushAsync(new PromotionsPage());
			IsBusy = false;
		}

        public async Task PushIxdeliaCard()
        {
			IsBusy = true;
            // The analytics label sent here differs from the menu title; it is the value recorded
            // with the event.
            AnalyticsConnect.LogEvent(Event.Navigation_TappedMenuItem, "CyteVik");
            await navigation.PushAsync(new IxdeliaCardMenuPage());
			IsBusy = false;
        }

        public void PushRecruiting()
        {
			IsBusy = true;
            AnalyticsConnect.LogEvent(Event.Navigation_TappedMenuItem, "JobsAndCareers");
            // OpenUri returns without waiting for the browser, so IsBusy is set and cleared within
            // one synchronous call. new Uri throws if RecruitingUrl is null or not an absolute
            // URI.
            Device.OpenUri(new Uri(config.RecruitingUrl));
			IsBusy = false;
        }

        public async Task PushContactUs()
        {
			IsBusy = true;
            AnalyticsConnect.LogEvent(Event.Navigation_TappedMenuItem, "ContactUs");
            await navigation.PushAsync(new ContactUsPage());
			IsBusy = false;
        }

		public void PushGiftCard()
		{
			IsBusy = true;
            AnalyticsConnect.LogEvent(Event.Navigation_TappedMenuItem, "GiftCard");
            Device.OpenUri(new Uri(config.GiftCardUrl));
			IsBusy = false;
		}

		public async Task PushFollowUs()
		{
			IsBusy = true;
            AnalyticsConnect.LogEvent(Event.Navigation_TappedMenuItem, "FollowUs");
			// The preferred store is read at tap time, so the link reflects whichever store is
			// stored when the entry is pressed.
			var preferenceManager = Context.Resolve<PreferenceManager>();
			var instagram = preferenceManager.GetStore().Instagram;
            // If Instagram is "shopname", the suffix is "?instagram=shopname"; if it is null, the
            // suffix is empty and the bare SocialLinksUrl is used.
            var instagramAddition = instagram != null ? $"?instagram={instagram}" : "";
			var url = $"{config.SocialLinksUrl}{instagramAddition}";
			await navigation.PushAsync(new WebPage(url, "Follow Us", true, null, "FollowUsWebPage"));
			IsBusy = false;
		}

		public async Task PushFeedback()
		{
			IsBusy = true;
            AnalyticsConnect.LogEvent(Event.Navigation_TappedMenuItem, "Feedback");
			await navigation.PushAsync(new FeedbackPage());
			IsBusy = false;
		}

		public void PushPrivacyPolicy()
		{
			IsBusy = true;
            AnalyticsConnect.LogEvent(Event.Navigation_TappedMenuItem, "PrivacyPolicy");
            Device.OpenUri(new Uri(config.PrivacyUrl));
			IsBusy = false;
		}

		public async Task PushTermsAndConditions()
		{
			IsBusy = true;
            AnalyticsConnect.LogEvent(Event.Navigation_TappedMenuItem, "TermsAndConditions");
            // This opens in the in-app WebPage rather than the device browser, unlike the privacy
            // policy entry.
            await navigation.PushAsync(new WebPage(config.TermsAndConditionsUrl, 
                                                   "Terms and Conditions", 
			                                       true, 
			                                       null, 
			                                       "TermsAndConditionsWebPage"));
			IsBusy = false;
		}

	    public void PushDoNotSell()
	    {
		    IsBusy = true;
            AnalyticsConnect.LogEvent(Event.Navigation_TappedMenuItem, "DoNotSell");
            Device.OpenUri(new Uri(config.DoNotSellUrl));
            IsBusy = false;
	    }

	    public async Task PushAccessibilityStatement()
	    {
		    IsBusy = true;
            AnalyticsConnect.LogEvent(Event.Navigation_TappedMenuItem, "AccessibilityPolicy");
            await navigation.PushAsync(new WebPage(config.AccessibilityPolicyUrl, "Accessibility Statement", true, null, "AccessibilityPolicyWebPage"));
            IsBusy = false;
		}

	    public async Task PushDeveloperMenu()
		{
			// Unlike the other handlers, this one logs no analytics event for the developer page.
			IsBusy = true;
			await navigation.PushAsync(new DeveloperPage());
			IsBusy = false;
		}
    }
}
