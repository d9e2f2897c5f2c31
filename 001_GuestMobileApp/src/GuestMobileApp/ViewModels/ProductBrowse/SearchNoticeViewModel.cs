/*
 * Builds the notice shown above product search results. It reads the current search term or
 * promotion live from the given ProductSearchViewModel, formats a message and an item count, and
 * exposes commands to clear the search or open promotion details. It keeps no copy of the search,
 * so every property rereads it, and a promotion takes precedence over a search term for the
 * message, clear label and tap action. The owner calls UpdateSearchNotice when the search changes
 * and UpdateResultCount when a result count arrives.
 */
using GuestMobileApp.Cms.Model;
using GuestMobileApp.Configuration;
using GuestMobileApp.Manager;
using GuestMobileApp.Views.Promotions;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.ProductBrowse
{
    public class SearchNoticeViewModel : BaseViewModel
    {
        public string OriginalSource { get; set; }

        private ProductSearchViewModel productSearchViewModel;

        private bool isSearchMessageVisible;

        private string searchMessage;
        private string searchCountMessage;

        private int count = 0;

        /// <summary>
        /// Both read null when ProductSearch is null, which UpdateSearchNotice treats as nothing to
        /// show.
        /// </summary>
        private string Search => productSearchViewModel.ProductSearch?.Search;
        private Promotion Promotion => productSearchViewModel.ProductSearch?.Promotion;

        public string ClearText => Promotion == null ? "Clear Search" : "Clear Promotion";

        public string AccessibilityHelpText => Promotion == null ? null : "Tap for promotion details";

        /// <summary>
        /// Joined with no separator; a null part adds nothing, so with no count this is the message
        /// alone.
        /// </summary>
        public string AccessibilityName => searchMessage + searchCountMessage;

        public Command ResetCommand { get; private set; }

        public Command TappedMessageCommand { get; private set; }

        public SearchNoticeViewModel(string originalSource, ProductSearchViewModel productSearchViewModel)
        {
            OriginalSource = originalSource;
            this.productSearchViewModel = productSearchViewModel;
            ResetCommand = new Command(ClearSearchOrPromotion);
            TappedMessageCommand = new Command(async () => await TappedMessage());

            // Fills in the text and visibility for the search already in place; count is still 0
            // here, so no count text is shown yet.
            UpdateSearchNotice();
        }

        public bool IsSearchMessageVisible
        {
            get => isSearchMessageVisible;
            set => SetProperty(ref isSearchMessageVisible, value);
        }

        public string SearchMessage
        {
            get => searchMessage;
            set
            {
                if (SetProperty(ref searchMessage, value))
                {
                    OnPropertyChanged(nameof(AccessibilityName));
                }
            }
        }

        public string SearchCountMessage
        {
            get => searchCountMessage;
            set
            {
                if (SetProperty(ref searchCountMessage, value))
                {
                    OnPropertyChanged(nameof(AccessibilityName));
                }
            }
        }

        public void UpdateResultCount(int count)
        {
            this.count = count;
            SetSearchCount();
        }

        public void UpdateSearchNotice()
        {
            // The notice shows if either a search term or a promotion is present.
            if (Search != null || Promotion != null)
            {
                SetSearchMessage();
                SetSearchCount();
                IsSearchMessageVisible = true;
            }
            else
            {
                SearchMessage = null;
                SearchCountMessage = null;
                IsSearchMessageVisible = false;
                // The early return skips the ClearText and AccessibilityHelpText change
                // notifications while the notice is hidden.
                return;
            }

            OnPropertyChanged(nameof(AccessibilityHelpText));
            OnPropertyChanged(nameof(ClearText));
        }

        private void SetSearchMessage()
        {
            if (Promotion != null)
            {
                // A promotion with no short name still shows the notice, with empty message text.
                SearchMessage = Promotion.ShortName ?? "";
            }
            else if (Search != null)
            {
                SearchMessage = "You searched for \"" + Search + "\"";
            }
        }

        public void SetSearchCount()
        {
            // For example, 1 gives "(1 item)" and 12 gives "(12 items)"; zero or a negative count
            // clears the count text.
            if (count > 0)
            {
                string suffix = count > 1 ? "s" : string.Empty;

                SearchCountMessage = $"({count} item{suffix})";
            }
            else
            {
                SearchCountMessage = null;
            }
        }

        public async System.Threading.Tasks.Task TappedMessage()
        {
            if (Promotion != null)
            {
                await PromotionDetailPage.PushModal(Promotion.Id, OriginalSource);
            }
        }

        private void ClearSearchOrPromotion()
        {
            if (Promotion != null)
            {
                // The event is logged before the clear below, so it is built from the promotion or
                // search term that is still current.
                AnalyticsConnect.LogEvent(Event.Promotion_ClearedSearch, null, Promotion.ReportingParams);
            }
            else
            {
                AnalyticsConnect.LogEvent(Event.Keyword_ClearedSearch, null, new Dictionary<string, object> { { "search_term", Search } });
            }
            productSearchViewModel.ClearSearchAndPromotion();
        }

        ~SearchNoticeViewModel()
        {
        }
    }
}
