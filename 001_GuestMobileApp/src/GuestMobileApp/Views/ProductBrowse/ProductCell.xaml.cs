/*
 * A reusable product cell whose compiled XAML layout is built in the constructor. It exposes two
 * bindable properties that a parent page can bind: a command that takes a ProductCellViewModel,
 * and a ViewType value that defaults to Front.
 */
using GuestMobileApp.Services;
using GuestMobileApp.ViewModels.ProductBrowse;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.ProductBrowse
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductCell : ContentView
    {
        /// <summary>
        /// Registered with a null default and OneWay binding, so values flow only from the binding
        /// source into the cell, and reading the property before it is bound yields null.
        /// </summary>
        public static readonly BindableProperty SelectedProductCommandProperty = BindableProperty.Create(
            propertyName: nameof(SelectedProductCommand),
            returnType: typeof(Command<ProductCellViewModel>),
            declaringType: typeof(ProductCell),
            defaultValue: default(Command<ProductCellViewModel>),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Front is the value returned whenever no binding or local value has been set.
        /// </summary>
        public static readonly BindableProperty SelectedViewProperty = BindableProperty.Create(
            propertyName: nameof(SelectedView),
            returnType: typeof(ViewType),
            declaringType: typeof(ProductCell),
            defaultValue: ViewType.Front,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The accessors go through GetValue and SetValue, so bindings and change notification see
        /// the same stored value.
        /// </summary>
        public Command<ProductCellViewModel> SelectedProductCommand
        {
            get { return (Command<ProductCellViewModel>)GetValue(SelectedProductCommandProperty); }
            set { SetValue(SelectedProductCommandProperty, value); }
        }

        public ViewType SelectedView
        {
            get { return (ViewType)GetValue(SelectedViewProperty); }
            set { SetValue(SelectedViewProperty, value); }
        }

        public ProductCell()
        {
            // Builds the compiled layout and must run before any named XAML element is used.
            InitializeComponent();
        }

        ~ProductCell()
        {
        }
    }
}
