/*
 * Shows the bound product's promotion relations as a stack of tappable labels, rebuilt whenever
 * the ProductDetailViewModel reports a new Product. Tapping a label runs PushPromotionCommand with
 * that relation's Id. Each rebuild also gives the view model a constraint that lines up this
 * view's bottom with its parent's bottom.
 */
using GuestMobileApp.ViewModels;
using GuestMobileApp.ViewModels.ProductDetail;
using Xamarin.Forms;

namespace GuestMobileApp.Views.ProductDetail
{
    public partial class ProductDetailView : ContentView
    {
        public ProductDetailView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is ProductDetailViewModel productDetailViewModel)
            {
                productDetailViewModel.PropertyChanged += ProductDetailPropertyChanged;
                UpdatePromotionLabels(productDetailViewModel);
            }
        }

        private void ProductDetailPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes are ignored, so the labels follow only a replaced Product.
            if (e.PropertyName == nameof(ProductDetailViewModel.Product))
                UpdatePromotionLabels(BindingContext as ProductDetailViewModel);
        }

        private void UpdatePromotionLabels(ProductDetailViewModel productDetailViewModel)
        {
            // Clearing first stops labels from piling up across rebuilds. A null Product or a null
            // relation list leaves the stack empty.
            PromotionStack.Children.Clear();
            var promotionRelations = productDetailViewModel.Product?.PromotionRelations;
            if (promotionRelations != null)
            {
                foreach (var pr in promotionRelations)
                {
                    PromotionStack.Children.Add(LabelForPromotionRelationship(pr, productDetailViewModel));
                }
            }

            productDetailViewModel.ProductDetailYConstraint = Constraint.RelativeToParent(parent =>
            {
                // Height is read each time the constraint is evaluated. For example, a parent at Y
                // 0 with Height 800 and this view at 120 high gives Y 680.
                return parent.Y + parent.Height - Height;
            });
        }

        private View LabelForPromotionRelationship(Model.PromotionRelation pr,
            ProductDetailViewModel productDetailViewModel)
        {
            var label = new Label()
            {
                Text = pr.ShortName,
                TextColor = (Color) Application.Current.Resources["LightGray"],
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            // Wrapping the label lets the padding enlarge the tap area and puts the gesture and
            // accessibility settings on one element.
            var contentView = new ContentView()
            {
                Content = label,
                Padding = new Thickness(0, 4, 4, 4),
                HorizontalOptions = LayoutOptions.Start,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = productDetailViewModel.PushPromotionCommand,
                        CommandParameter = pr.Id
                    },
                }
            };
            
            // Setup accessibility properties
            AutomationProperties.SetIsInAccessibleTree(contentView, true);
            AutomationProperties.SetName(contentView, pr.ShortName);
            AutomationProperties.SetHelpText(contentView, "Tap for promotion details");

            return contentView;
        }
    }
}
