/*
 * Backs a product detail screen by loading one product and the guest's open reservations for the
 * current store, tracking the chosen color, size and dimension, and exposing labels, images,
 * prices and commands for binding. Construction creates the commands and MessagingCenter
 * subscriptions, then starts SetProduct on a background task; SetProduct clears old state and
 * calls Refresh, which fetches the product, reservations and favorites in parallel. Setting
 * Product cascades through ColorCode, Size, Dimension and Sku10, whose setters raise change
 * notifications and recompute images, favorite options and price labels. Reserve runs a chain of
 * checks, and the popups it opens re-enter it through subscribed messages. CleanUp removes those
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using GuestMobileApp.Api;
using GuestMobileApp.Configuration;
using GuestMobileApp.LocalSettings;
using GuestMobileApp.Model;
using GuestMobileApp.Net;
using GuestMobileApp.ViewModels.Favorites;
using GuestMobileApp.ViewModels.ProductBrowse;
using GuestMobileApp.Util;
using GuestMobileApp.Views.GuestProfile;
using GuestMobileApp.Views.ProductDetail;
using GuestMobileApp.Views.Reservations;
using GuestMobileApp.Manager;
using GuestMobileApp.Views.Promotions;
using Xamarin.Essentials;
using Type = System.Type;

namespace GuestMobileApp.ViewModels.ProductDetail
{
    /// <summary>
    /// Members used here but not declared in this class, such as preferenceManager,
    /// storeFavoritesViewModel, ToggleFavoriteCommand and the four-argument SetFavoriteOptions,
    /// come from the base view model, which is built with the large style.
    /// </summary>
    public class ProductDetailViewModel : FavoriteButtonViewModel
    {
        /// <summary>
        /// Each service is resolved once per instance by these field initializers, which run before
        /// the constructor body, so they are ready when Init wires the commands.
        /// </summary>
        private readonly ProductService productService = Context.Resolve<ProductService>();
        private readonly ReservationService reservationService = Context.Resolve<ReservationService>();
        private readonly ImageService imageService = Context.Resolve<ImageService>();
        private readonly MessageManager messageManager = Context.Resolve<MessageManager>();
        private readonly IPopupUtil popupUtil = Context.Resolve<IPopupUtil>();
        private readonly IAccessibility accessibility = Context.Resolve<IAccessibility>();

        /// <summary>
        /// Taken from the parent page in Init and used for modal pushes and pops, while Reserve
        /// pushes through page.Navigation directly.
        /// </summary>
        private INavigation navigation;
        /// <summary>
        /// Carried into promotion navigation and reservation analytics; it may be null, which
        /// PushPromotion allows for.
        /// </summary>
        private EventSource eventSource;
        private Page page;
        private Product product;
        private string productId;
        private string sku;
        private ObservableCollection<ProductDetailImage> productImages;
        private List<Reservation> reservations;
        private bool isViewingProductDetails;
        private string colorCode;
        private string size;
        private string dimension;
        private bool isBusyReserving;
        /// <summary>
        /// Set around every navigation; most command predicates read it, so a second tap is ignored
        /// until the first navigation finishes.
        /// </summary>
        private bool isBusyNavigating;
        private Constraint productDetailYConstraint;
        /// <summary>
        /// Re-read from preferences at the start of every Refresh and used both to scope
        /// reservations and to filter product options by store.
        /// </summary>
        public int StoreNumber { get; private set; }
        
        public Thickness Thickness { get; set; }

        public Constraint ProductDetailYConstraint
        {
            get { return productDetailYConstraint; }
            set { SetProperty(ref productDetailYConstraint, value); }
        }
 
        private string originalPriceLabel;
        private string salePriceLabel;

        /// <summary>
        /// The top inset of 10 is applied only on iOS with a major version below 11; on every other
        /// platform Thickness keeps its default of zero.
        /// </summary>
        public ProductDetailViewModel(string productId, string sku, Page page, EventSource eventSource) : base(Style.Large)
        {
            if (DeviceInfo.Platform.ToString() == "iOS" && DeviceInfo.Version.Major < 11)
            {
                Thickness = new Thickness(0,10,0,0);
            }
            Init(productId, sku, page, eventSource);
        }
     
        /// <summary>
        /// Commands are created before SetProduct starts because the Product and IsBusyNavigating
        /// setters call ChangeCanExecute on them. Task.Run returns at once, so the constructor
        /// finishes before any data arrives and DoneLoading stays false until both callbacks in
        /// Refresh have run.
        /// </summary>
        private void Init(string initalProductId, string initialSku, Page parentPage, EventSource eventSource)
        {
            this.eventSource = eventSource;
            page = parentPage;
            navigation = parentPage.Navigation;

            // Predicates that read IsBusyNavigating are re-evaluated only because its setter calls
            // ChangeCanExecute on each of these commands.
            BackCommand = new Command(async () => await Back(), () => !IsBusyNavigating);
            ViewProductDetailsCommand = new Command(ViewProductDetails);
            HideProductDetailsCommand = new Command(HideProductDetails);
            ViewProductInfoCommand = new Command(async () => await ViewProductInfo(), () => !IsBusyNavigating);
            ViewProductOptionsCommand = new Command(async () => await ViewProductOptions(), () => !IsBusyNavigating);
            CloseColorSwatchesCommand = new Command(CloseColorSwatches);
            // Buy Online also needs a loaded product that is available online; the Product setter
            // re-checks it whenever the product changes.
            BuyOnlineCommand = new Command(BuyOnline, () => BuyOnlineEnabled());
            ReserveCommand = new Command(async () => await Reserve(), () => !IsBusyNavigating);
            ProductImages = new ObservableCollection<ProductDetailImage>();

            // The bound command parameter is the promotion id, typed as long.
            PushPromotionCommand = new Command<long>(async (long promoId) => await PushPromotion(promoId), (long obj) => !IsBusyNavigating );

            // Each subscription is keyed by this instance and a message name; CleanUp removes each
            // one with the same name and type arguments.
            MessagingCenter.Subscribe<object, Dictionary<string, object>>(this, MessageManager.CancelledReservation,
                async (sender, args) => await CancelledReservation(args));

            MessagingCenter.Subscribe<object, Dictionary<string, object>>(this, MessageManager.RefreshProduct,
                async (sender, args) => await Refresh());
            // Completing the contact details popup resumes the reservation through the
            // notifications check, and completing the notifications popup reruns Reserve directly.
            MessagingCenter.Subscribe<object>(this, MessageManager.CompletedContactDetailsPopup, async sender => await RequestNotificationsOrCompleteReservation());
            MessagingCenter.Subscribe<object>(this, MessageManager.CompletedNotificationsRepromptPopup, async sender => await CompleteReservation());
            MessagingCenter.Subscribe<object>(this, MessageManager.LoginNotification, async obj => await Refresh());
            MessagingCenter.Subscribe<object>(this, MessageManager.LogoutNotification, async obj => await Refresh());
        
            Task.Run(async () => await SetProduct(initalProductId, initialSku));
        }

        /// <summary>
        /// When the device is not registered for remote notifications, the reprompt popup is shown
        /// and its completion message leads to CompleteReservation; otherwise Reserve runs again
        /// from its first check.
        /// </summary>
        private async Task RequestNotificationsOrCompleteReservation()
        {
            if (!SettingsManager.RegisteredForRemoteNotifications.Get())
            {
                popupUtil.PresentFullscreen("Notifications Pop Up", typeof(NotificationsRepromptPopup));
            }
            else
            {
                await Reserve();
            }
        }

        private async Task CompleteReservation()
        {
            await Reserve();
        }

        /// <summary>
        /// StoreNumber is updated first so the reservation lookup and any later option filtering
        /// use the current store. The product and reservation callbacks each raise DoneLoading,
        /// because it turns true only once both have arrived, whichever finishes last. Only
        /// reservations in status CREATED or CONFIRMED are fetched, so IsReserved reflects open
        /// reservations.
        /// </summary>
        public async Task Refresh()
        {
            StoreNumber = preferenceManager.GetStore().StoreNumber;
            var guest = await preferenceManager.GetGuestAsync();

            var productTask = productService.GetProduct(productId, (ServiceResponse<Product> response) => {
                Product = response.Data;
                OnPropertyChanged("DoneLoading");
                OnPropertyChanged("IsBusyReserving");
            });

            var reservationTask = reservationService.FindReservation(guest, StoreNumber, this.productId, new List<string> { "CREATED", "CONFIRMED" }, (ServiceResponse<Resources<Reservation>> response) => {
                this.Reservations = response.Data.Content;
                OnPropertyChanged("DoneLoading");
                OnPropertyChanged("IsBusyReserving");
            });

            var favoritesTask = storeFavoritesViewModel.RefreshFavorites();

            await Task.WhenAll(productTask, reservationTask, favoritesTask);
        }

        /// <summary>
        /// Sku is set before Product so the Product setter can choose the starting color from it.
        /// Setting Product to null first clears images, reservations, the details panel and the
        /// selection, so nothing from the previous product shows while Refresh loads.
        /// </summary>
        public async Task SetProduct(string initalProductId, string initialSku)
        {
            productId = initalProductId;
            Sku = initialSku;
            Product = null;
            await Refresh();
        }
        public Command BackCommand { get; set; }
        public Command ViewProductDetailsCommand { get; set; }
        public Command HideProductDetailsCommand { get; set; }
        public Command ViewProductInfoCommand { get; set; }
        public Command ViewProductOptionsCommand { get; set; }
        public Command CloseColorSwatchesCommand { get; set; }
        public Command ReserveCommand { get; set; }
        public Command BuyOnlineCommand { get; set; }
        public Command PushPromotionCommand { get; set; }

        public bool IsBusyReserving
        {
            get { return isBusyReserving; }
            private set { SetProperty(ref isBusyReserving, value); }
        }

        /// <summary>
        /// Commands are notified only when SetProperty reports a change, so setting the same value
        /// twice does no extra work.
        /// </summary>
        public bool IsBusyNavigating
        {
            get { return isBusyNavigating; }
            private set
            {
                if (SetProperty(ref isBusyNavigating, value))
                {
                    ToggleFavoriteCommand.ChangeCanExecute();
                    BackCommand.ChangeCanExecute();
                    ViewProductInfoCommand.ChangeCanExecute();
                    PushPromotionCommand.ChangeCanExecute();
                    ViewProductOptionsCommand.ChangeCanExecute();
                    ToggleFavoriteCommand.ChangeCanExecute();
                    BuyOnlineCommand.ChangeCanExecute();
                    ReserveCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// True only after both the product and the reservation list have been loaded; clearing
        /// Product also clears Reservations, which turns it false again.
        /// </summary>
        public bool DoneLoading => Product != null && Reservations != null;

        public bool IsReserved => Reservations != null && Reservations.Count > 0;

        /// <summary>
        /// Private setter; because several bound properties derive from the list, each of them is
        /// notified here. Adding to the list in place does not pass through this setter.
        /// </summary>
        private List<Reservation> Reservations
        {
            get { return reservations; }
            set
            {
                reservations = value; OnPropertyChanged("Reservations");
                OnPropertyChanged("IsReserved");
                OnPropertyChanged("ReservationLabel");
                OnPropertyChanged("DoneLoading");
                OnPropertyChanged("ReserveTagImage");
                OnPropertyChanged("ProductDetailsHelpText");
                OnPropertyChanged("ReserveHelpText");
            }
        }

        public string ReservationLabel => IsReserved ? "Reserved" : "Reserve in Store";

        public string ReserveHelpText
        {
            get
            {
                if (Product == null) return null;
       
                return IsReserved ? $"You have {Product.Name} reserved. Tap to view your reservations." : $"Tap to reserve {Product.Name}.";
            }
        }

        /// <summary>
        /// Combines the product's size name with the description of the first sku whose SizeCode
        /// equals Size. For example, a size name "Waist" and a matching description "32" give
        /// "Waist: 32"; with no size chosen the label is just "Waist", and with no product it is
        /// null.
        /// </summary>
        public string SizeLabel =>
            CreateSizeLabel(product?.SizeName, Size == null ? null : Product?.Skus.FirstOrDefault(s => s.SizeCode == Size)?.SizeDescription);

        /// <summary>
        /// Same rule as SizeLabel, using the dimension name and the description of the first sku
        /// whose DimensionCode equals Dimension.
        /// </summary>
        public string DimensionLabel =>
            CreateSizeLabel(product?.DimensionName,
                Dimension == null ? null : Product?.Skus.FirstOrDefault(s => s.DimensionCode == Dimension)?.DimensionDescription);

        public string OriginalPriceLabel
        {
            get { return originalPriceLabel; }
            set { SetProperty(ref originalPriceLabel, value); }
        }

        public string SalePriceLabel
        {
            get { return salePriceLabel; }
            set { SetProperty(ref salePriceLabel, value); }
        }

        public ObservableCollection<ProductDetailImage> ProductImages
        {
            get { return productImages; }
            private set
            {
                if (SetProperty(ref productImages, value))
                {
                    OnPropertyChanged("ImageHelpText");
                }
            }
        }

        /// <summary>
        /// A non-null product picks its starting color from the first sku matching Sku, which
        /// rebuilds the images, then tries to preselect a size. A null product resets the selection
        /// state. Favorite options are refreshed in both cases.
        /// </summary>
        public Product Product
        {
            get
            {
                return product;
            }
            private set
            {
                product = value; 
                OnPropertyChanged("Product");
                BuyOnlineCommand.ChangeCanExecute();
             
                if (product != null)
                {
                    // ColorCode must be set before SetInitialSizes, which filters options by the
                    // current color.
                    ColorCode = product.GetSkus(Sku).FirstOrDefault()?.ColorCode;
                    SetInitialSizes();
                    OnPropertyChanged("ImageAspect");
                    OnPropertyChanged("SizeLabel");
                    OnPropertyChanged("DimensionLabel");
                    OnPropertyChanged("DetailViewHeightConstraint");
                    OnPropertyChanged("DetailViewYConstraint");
                    OnPropertyChanged("AvailabilityLabel");
                    OnPropertyChanged("ProductDetailsHelpText");
                    OnPropertyChanged("ReserveHelpText");
                }
                else
                {
                    ProductImages = new ObservableCollection<ProductDetailImage>();
                    Reservations = null;
                    IsViewingProductDetails = false;
                    ColorCode = null;
                    Size = null;
                    Dimension = null;
                    // With Product null, the Sku10 setter skips the option lookup and only
                    // refreshes favorites and raises its change.
                    Sku10 = null;
                }

                SetFavoriteOptions();
            }
        }

        /// <summary>
        /// There are two routes. If Sku is a full Sku10 code with inventory in this store, it is
        /// selected directly. Otherwise, when My Sizes is enabled and the product has sizes, the
        /// guest's saved sizes are matched against the options. A selection is made only when the
        /// match narrows to exactly one option.
        /// </summary>
        public void SetInitialSizes()
        {
            // When Sku is a Sku10 code without store inventory, neither branch runs, so nothing is
            // preselected.
            if (Sku.IsSku10())
            {
                if (Product?.GetSku10(sku).HasInventory(StoreNumber) == true)
                {
                    Sku10 = Sku;
                    return;
                }
            }
            else if (Context.Resolve<SizeFiltersViewModel>().MySizesEnabled)
            {
                if (Product?.HasSize == true)
                {
                    string preferenceKey = null;
                    // The preference key is chosen by product naming: the Shoes department, or
                    // Size with Width, uses shoeSize; Waist uses waist; Size with an empty
                    // dimension outside Accessories, Bottoms and Swimwear uses shirtSize. Any
                    // other product keeps no preselection.
                    if (Product.SuperDepartment == "Shoes" || (Product.SizeName == "Size" && Product.DimensionName == "Width"))
                    {
                        preferenceKey = "shoeSize";
                    }
                    else if (Product.SizeName == "Waist")
                    {
                        preferenceKey = "waist";
                    }
                    else if (Product.SizeName == "Size" && Product.DimensionName == "" && !new[] {"Accessories", "Bottoms", "Swimwear"}.Contains(Product.SuperDepartment))
                    {
                        preferenceKey = "shirtSize";
                    }
                    else
                    {
                        return;
                    }

                    var sizes = Context.Resolve<SizeFiltersViewModel>().SizePreferences(preferenceKey)
                        .Select(pref => pref.Value).ToList();
                    if (sizes == null || sizes.Count == 0)
                    {
                        return;
                    }

                    // Options are narrowed to those in this store with the current color, then to
                    // the guest's preferred size names.
                    ProductOptions options = Product.Options.Filter(StoreNumber, ColorCode, null, null).FilterBySizeName(sizes);
                    if (options.Count >= 1)
                    {
                        var lengths = Context.Resolve<SizeFiltersViewModel>().SizePreferences("length")
                            .Select(pref => pref.Value).ToList();
                        // The length filter applies only when length preferences exist and the
                        // first remaining sku's dimension is Length. For example, waist 32 may
                        // leave 32x30 and 32x32, and a saved length of 32 narrows that to one
                        // option, which is selected. Otherwise the size match alone must leave
                        // exactly one option.
                        if (lengths != null && lengths.Count > 0 && options.Skus[0].DimensionName == "Length")
                        {
                            var lengthFilteredOptions = options.FilterByDimensions(lengths);
                            if (lengthFilteredOptions.Count == 1)
                            {
                                Sku10 = lengthFilteredOptions.Sku10;
                            }
                        }
                        else if (options.Count == 1)
                        {
                            Sku10 = options.Sku10;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Outside portrait orientation, images always fit. In portrait, the listed department ids
        /// fit and every other department fills; with no product the id becomes 0, which is not
        /// listed, so the image fills.
        /// </summary>
        public Aspect ImageAspect => DeviceDisplay.MainDisplayInfo.Orientation != DisplayOrientation.Portrait
            ? Aspect.AspectFit
            : (new[] {41, 43, 91, 93}.Contains(product?.DepartmentId ?? 0) ? Aspect.AspectFit : Aspect.AspectFill);

        /// <summary>
        /// Holds the code passed to SetProduct, which may be in either the Sku10 or the Sku6 form;
        /// SetInitialSizes and SetFavoriteOptions both branch on that form.
        /// </summary>
        public string Sku
        {
            get { return sku; }
            private set { sku = value; OnPropertyChanged(nameof(Sku)); }
        }

        /// <summary>
        /// The getter is never stored: it filters the options by store, color, size and dimension
        /// and returns their Sku10. The setter looks a code up and splits it back into color, size
        /// and dimension, so the getter then resolves to the same selection.
        /// </summary>
        public string Sku10
        {
            get
            {
                if (Product == null)
                {
                    return null;
                }

                var validOptions = Product.Options.Filter(StoreNumber, ColorCode, Size, Dimension);
                return validOptions.Sku10;
            }

            set
            {
                if (Product != null)
                {
                    var sku = Product.GetSku10(value);
                    ColorCode = sku.ColorCode;
                    Size = sku.SizeCode;
                    // Products without a dimension keep Dimension null, which the completeness
                    // checks in SetFavoriteOptions and Reserve depend on.
                    Dimension = Product.HasDimension ? sku.DimensionCode : null;
                }

                SetFavoriteOptions();
                OnPropertyChanged("Sku10");
            }
        }

        /// <summary>
        /// Assigning the current value does nothing, so the image list is rebuilt and prices
        /// recalculated only when the color really changes.
        /// </summary>
        public string ColorCode
        {
            get { return colorCode; }
            set
            {
                if (!Equals(colorCode, value))
                {
                    colorCode = value;

                    if (colorCode != null)
                    {
                        List<ViewPath> viewPaths = product.GetViewPaths(ColorCode);
                        ObservableCollection<ProductDetailImage> productImages = new ObservableCollection<ProductDetailImage>();

                        // Swatch views are left out of the gallery. Accessibility labels come from
                        // the view name: "MISC_1" becomes "MISC 1", then "miscellaneous 1", then
                        // "miscellaneous 1 image".
                        foreach(ViewPath viewPath in viewPaths)
                        {
                            if(viewPath.View == "SWATCH")
                            {
                                continue;
                            }
                            string accessibilityLabel = viewPath.View.Replace("_"," ").Replace("MISC","miscellaneous").ToLower() + " image";
                            ProductDetailImage image = new ProductDetailImage(
                                imageService.ImageUri(viewPath, DeviceScreenUtil.ScreenWidthDip, 0.8f, ImageQuality.High),
                                accessibilityLabel);
                            productImages.Add(image);
                        }
                        ProductImages = productImages;
                    }
                    else
                    {
                        ProductImages = new ObservableCollection<ProductDetailImage>();
                    }

                    // Sku10 and ColorSwatch both derive from the color, so they are notified along
                    // with it.
                    OnPropertyChanged(nameof(ColorCode));
                    OnPropertyChanged(nameof(ColorSwatch));
                    OnPropertyChanged(nameof(Sku10));
                    SetFavoriteOptions();
                    SetPriceLabel();
                }
            }
        }

        /// <summary>
        /// With a product loaded, sku6 comes from the first option in the current color. Sku10 is
        /// kept only if the product has a single sku or the selection is complete, meaning a size
        /// and, when the product has dimensions, a dimension.
        /// </summary>
        private void SetFavoriteOptions()
        {
            string sku10;
            string sku6;
            if (Product != null)
            {
                sku10 = Sku10;
                if (Product.Skus.Count() > 1)
                {
                    if (Size == null || (Product.HasDimension && Dimension == null))
                    {
                        // Options not complete, don't save spcific sku in favorites.
                        sku10 = null;
                    }
                }
                sku6 = Product.Options.FilterByColorCode(ColorCode).Skus.FirstOrDefault().Sku6;
                SetFavoriteOptions(Product.Id, Product.Name, sku6, sku10);
                return;
            }

            // Without a product, both codes come from the Sku string. A Sku10 code gives sku10
            // directly and its first six characters as sku6; a Sku6 code gives sku6 and a null
            // sku10; any other form gives null for both.
            sku10 = Sku != null && Sku.IsSku10() ? Sku  : null;
            sku6 = Sku != null && Sku.IsSku6() ? Sku : sku10?.Substring(0, 6);

            SetFavoriteOptions(productId, null, sku6, sku10);
        }
         
        public string AvailabilityLabel
        {
            get
            {
                if (Product != null)
                {
                    return Product.AvailableOnline ? "Buy Online" : "In-Store Only";
                }
                else
                {
                    return "";
                }
            }
        }

        public ColorSwatch ColorSwatch => product?.Options.GetColorSwatch(ColorCode);

        /// <summary>
        /// There is no equality check, so every assignment notifies and recalculates the price
        /// labels.
        /// </summary>
        public string Size
        {
            get { return size; }
            set
            {
                size = value;
                OnPropertyChanged("Size");
                OnPropertyChanged("SizeLabel");
                OnPropertyChanged("Sku10");

                SetPriceLabel();
            }
        }

        public string Dimension
        {
            get { return dimension; }
            set
            {
                dimension = value;
                OnPropertyChanged("Dimension");
                OnPropertyChanged("DimensionLabel");
                OnPropertyChanged("Sku10");
                SetPriceLabel();
            }
        }

        /// <summary>
        /// Prices come from the skus matching the store, color, size and dimension; if none match,
        /// every sku of the product is used; if the product has no skus, its own price is shown
        /// without a sale label. For example, base prices 40 and 50 with sell prices 40 and 35 give
        /// an original range from 40 to 50 and a sale range from 35 to 40.
        /// </summary>
        private void SetPriceLabel()
        {
            if (product != null)
            {
                var validSkuOptions = Product.Options.Filter(StoreNumber, ColorCode, Size, Dimension).Skus;
                if (validSkuOptions == null || validSkuOptions.Count == 0)
                {
                    validSkuOptions = Product.Skus;
                }

                if (validSkuOptions == null || validSkuOptions.Count == 0)
                {
                    OriginalPriceLabel = product.Price.GenerateDisplayPrice(product.Price);
                    SalePriceLabel = "";
                    return;
                }

                var prices = validSkuOptions.Select(availableSku => availableSku.BasePrice);
                OriginalPriceLabel = prices.Min().GenerateDisplayPrice(prices.Max());

                // The sale label is shown only when at least one sku's sell price differs from its
                // base price.
                if (validSkuOptions.Any(availableSku => availableSku.BasePrice != availableSku.SellPrice))
                {
                    var salePricesAvailable = validSkuOptions.Select(availableSku => availableSku.SellPrice);
                    decimal maxSalePrice = salePricesAvailable.Max();
                    decimal minSalePrice = salePricesAvailable.Min();
                    SalePriceLabel = minSalePrice.GenerateDisplayPrice(maxSalePrice);
                } else
                {
                    SalePriceLabel = "";
                }

            }
            else
            {
                OriginalPriceLabel = "";
                SalePriceLabel = "";
            }
        }

        public bool IsViewingProductDetails
        {
            get { return isViewingProductDetails; }
            private set
            {
                isViewingProductDetails = value;
                OnPropertyChanged("IsViewingProductDetails");
                OnPropertyChanged("ImageHelpText");
            }
        }

        /// <summary>
        /// The two parts are concatenated. With details open and three images this gives "Tap to
        /// hide product details, Swipe right or left for other images"; with details closed and one
        /// image it is empty.
        /// </summary>
        public string ImageHelpText
        {
            get
            {
                return (IsViewingProductDetails ? "Tap to hide product details, " : "") +
                    (ProductImages.Count > 1 ? "Swipe right or left for other images" : "");
            }
        }

        /// <summary>
        /// While the modal closes, the busy flag disables the other commands.
        /// </summary>
        private async Task Back()
        {
            IsBusyNavigating = true;
            
            await navigation?.PopModalAsync();
            
            IsBusyNavigating = false;
        }

        /// <summary>
        /// After the details panel opens, accessibility focus moves to the product name. This
        /// relies on the page having elements named ProductDetailView and ProductName.
        /// </summary>
        private void ViewProductDetails()
        {
            AnalyticsConnect.LogEvent(Event.ProductDetail_ViewedProductDetailView, productId);
            IsViewingProductDetails = true;
            View view = page.FindByName<View>("ProductDetailView");
            Label productNameLabel = view.FindByName<Label>("ProductName");
            accessibility.ScreenChanged(productNameLabel);
        }

        /// <summary>
        /// The source page is the event source's "original_source" parameter when present,
        /// otherwise "ProductDetail"; the gender comes from the originating product search, if any.
        /// </summary>
        private async Task PushPromotion(long promotionId)
        {
            IsBusyNavigating = true;
            string sourcePage = eventSource?.Parameters?.ContainsKey("original_source") == true ? eventSource.Parameters["original_source"]?.ToString() : null;
            await PromotionDetailPage.PushModal(promotionId, sourcePage ?? "ProductDetail", eventSource?.ProductSearch?.Gender);
            IsBusyNavigating = false;
        }

        private void HideProductDetails()
        {
            IsViewingProductDetails = false;
        }

        private async Task ViewProductInfo()
        {
            IsBusyNavigating = true;
            await navigation.PushModalAsync(new ProductInfoPage(Product));
            IsBusyNavigating = false;
        }

        /// <summary>
        /// The swatches are closed before the options page opens. DidSelectSku10 is passed in so a
        /// choice made there goes back through the Sku10 setter and updates color, size, dimension,
        /// images and prices.
        /// </summary>
        private async Task ViewProductOptions()
        {
            AnalyticsConnect.LogEvent(Event.ProductDetail_ViewedProductOptions, productId);
            IsBusyNavigating = true;
            CloseColorSwatches();
            await navigation.PushModalAsync(new ProductOptionsPage(Product, DidSelectSku10, this));
            IsBusyNavigating = false;
        }

        private void DidSelectSku10(string sku10)
        {
            Sku10 = sku10;
        }

        /// <summary>
        /// A null size name gives null whatever the description; a missing description gives the
        /// bare name.
        /// </summary>
        private string CreateSizeLabel(string sizeName, string sizeDescription)
        {
            if (sizeName == null) return null;

            return sizeDescription != null ? $"{sizeName}: {sizeDescription}" : sizeName;
        }

        private void CloseColorSwatches()
        {
            messageManager.SendCloseColorSwatches();
        }

        /// <summary>
        /// The message arguments must contain a "productId" key, since the dictionary indexer
        /// throws otherwise. A refresh happens only when the cancelled reservation is for the
        /// product shown here.
        /// </summary>
        public async Task CancelledReservation(Dictionary<string, object> args)
        {
            string productId = args["productId"] as string;
            if (!string.IsNullOrWhiteSpace(productId)) {
                if (productId == Product?.Id) {
                    await Refresh();
                }
            }
        }

        /// <summary>
        /// Checks run in order, and every early return clears IsBusyNavigating: an existing
        /// reservation opens the reservations page; a guest who is not logged in is offered login;
        /// a product with no options in this store is reported unavailable; an incomplete selection
        /// asks for color and size; missing contact details or an unprompted, unregistered device
        /// opens a popup whose completion message re-enters this method.
        /// </summary>
        public async Task Reserve()
        {
            IsBusyNavigating = true;

            var guest = await preferenceManager.GetGuestAsync();
            messageManager.SendCloseColorSwatches();

            if (IsReserved)
            {
                await page.Navigation.PushAsync(new ReservationsPage());
                IsBusyNavigating = false;
                return;
            }

            if (!guest.IsLoggedIn())
            {
                if (await page.DisplayAlert("Place Reservations", "Ready to place a reservation? Log in to get started", "Log In", "Cancel")) {
                    await LoginPage.PushLoginPage(navigation, null, null, null, Event.Account_LoggedInToPlaceReservation);
                    IsBusyNavigating = false;
                } else {
                    IsBusyNavigating = false;
                }
                return;
            }
 
            // Filtering by store alone asks whether any option exists here at all, which separates
            // "not in your store" from "choose a size".
            if (Sku10 == null && Product.Options.Filter(StoreNumber, null, null, null).Count == 0)
            {
                await page.DisplayAlert(null, "This item is not currently available in your store.", "OK");
                IsBusyNavigating = false;
                return;
            }

            if (Sku10 == null || (Product.Options.Count >= 1 && ((Product.HasSize && Size == null) || (Product.HasDimension && Dimension == null))))
            {
                await page.DisplayAlert(null, "Please select an available color and size.", "OK");
                IsBusyNavigating = false;
                return;
            }

            if (!guest.Customer.HasContactDetails)
            {
                popupUtil.PresentFullscreen("Contact Details Pop Up", typeof(ContactDetailPopup));
                IsBusyNavigating = false;
                return;
            }

            if (!SettingsManager.PromptedForNotificationsDetailsOnProductDetail.Get() && !SettingsManager.RegisteredForRemoteNotifications.Get())
            {
                popupUtil.PresentFullscreen("Notifications Re-prompt Pop Up", typeof(NotificationsRepromptPopup));
                IsBusyNavigating = false;
                return;
            }

            // IsBusyReserving stays set for the length of the request; the AfterOnMain callback
            // clears both busy flags.
            IsBusyReserving = true;
            await reservationService.CreateReservation(guest, StoreNumber, Product.Id, Sku10).SuccessOnMain(response =>
            {
                // The new reservation is appended to the existing list in place, so the
                // Reservations setter does not fire and each dependent property is notified by
                // hand. PlacedReservation is set before the reservations page is pushed, and the
                // two messages let other screens refresh.
                Reservations.Add(response.Data);
                OnPropertyChanged("Reservations");
                OnPropertyChanged("IsReserved");
                OnPropertyChanged("ReservationLabel");
                OnPropertyChanged("ReserveTagImage");
                OnPropertyChanged("ProductDetailsHelpText");
                OnPropertyChanged("ReserveHelpText");
                ReservationsPage.PlacedReservation = true;
                page.Navigation.PushAsync(new ReservationsPage());
                messageManager.SendReservationRefresh(this);
                messageManager.SendCreatedReservation(Product.Id);
                ReservationEvent(response.Data, Sku10);
                EventLogger.LogEvent("Created Reservation");
            }).AfterOnMain(response =>
            {
                IsBusyReserving = false;
                IsBusyNavigating = false;
            }).ExecuteAsync();
        }

        /// <summary>
        /// Opens the product's GetIxdeliaDotComUrl address in the browser; the busy flag is toggled
        /// around a synchronous call.
        /// </summary>
        private void BuyOnline()
        {
            AnalyticsConnect.LogEvent(Event.ProductDetail_BuyOnlineButton, productId);
            IsBusyNavigating = true;
            Context.Resolve<IBrowserUtil>().OpenUri(new Uri(Product.GetIxdeliaDotComUrl()));
            IsBusyNavigating = false;
        }

        /// <summary>
        /// Removes every subscription made in Init and detaches the swatch view's binding context,
        /// if that view is found on the page.
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();
            MessagingCenter.Unsubscribe<object, Dictionary<string, object>>(this, MessageManager.CancelledReservation);
            MessagingCenter.Unsubscribe<object, Dictionary<string, object>>(this, MessageManager.RefreshProduct);
            MessagingCenter.Unsubscribe<object>(this, MessageManager.CompletedContactDetailsPopup);
            MessagingCenter.Unsubscribe<object>(this, MessageManager.CompletedNotificationsRepromptPopup);
            MessagingCenter.Unsubscribe<object>(this, MessageManager.LoginNotification);
            MessagingCenter.Unsubscribe<object>(this, MessageManager.LogoutNotification);

            SwatchView swatchView = page?.FindByName<SwatchView>("SwatchView");
            if (swatchView != null)
            {
                swatchView.BindingContext = null;
            }
        }

        /// <summary>
        /// Also used as the Buy Online command's predicate, so the button turns off while
        /// navigating or when the product is not sold online.
        /// </summary>
        private bool BuyOnlineEnabled()
        {
            return Product != null && Product.AvailableOnline && !IsBusyNavigating;
        }

        /// <summary>
        /// Chosen from IsReserved; the Reservations setter and the reservation success path both
        /// notify it.
        /// </summary>
        public ImageSource ReserveTagImage =>
            IsReserved ? ImageSource.FromFile("ic_tag_reserved.png") : ImageSource.FromFile("ic_tag_unreserved.png");

        /// <summary>
        /// Null until the product loads; afterwards the text depends on whether an open reservation
        /// exists.
        /// </summary>
        public string ProductDetailsHelpText
        {
            get
            {
                if (Product == null) return null;
     
                return IsReserved ? $"You have {Product.Name} reserved. Tap to view product details." : "Tap to view product details, select your size, and reserve.";
            }
        }

        /// <summary>
        /// Sends the reservation to analytics together with the current product and the event
        /// source that opened this screen.
        /// </summary>
        public void ReservationEvent(Reservation reservation, string sku10)
        {
            AnalyticsConnect.TrackAppReservation(reservation, Product, eventSource);
        }
    }
}
