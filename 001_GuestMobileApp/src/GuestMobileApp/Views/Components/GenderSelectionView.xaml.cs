/*
 * Wraps a gender picker as a reusable view: the bindable properties of the outer view are copied
 * into a GenderSelectionViewModel that serves as the BindingContext of the inner
 * genderSelectionView element. Each property-changed callback pushes its new value into that view
 * model. A PropertyChanged handler carries the view model's SelectedGender back out to the Gender
 * property and then runs SelectedGenderCommand. The view model is built in the constructor from
 * the values the properties hold at that moment, so later values arrive only through the
 * callbacks.
 */
using GuestMobileApp.ViewModels.Components;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GuestMobileApp.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class GenderSelectionView : ContentView
    {
        /// <summary>
        /// Gender defaults to Women and binds two-way by default, so a page that binds it without
        /// naming a mode still receives the user's selection back.
        /// </summary>
        public static readonly BindableProperty GenderProperty = BindableProperty.Create(nameof(Gender), typeof(Manager.Gender), typeof(GenderSelectionView), Manager.Gender.Women, BindingMode.TwoWay, propertyChanged: OnGenderChanged);
        public static readonly BindableProperty SelectedGenderCommandProperty = BindableProperty.Create(nameof(SelectedGenderCommand), typeof(Command), typeof(GenderSelectionView), null, BindingMode.OneWay);
        public static readonly BindableProperty GenderOptionsProperty = BindableProperty.Create(nameof(GenderOptions), typeof(List<Manager.Gender>), typeof(GenderSelectionView), null, BindingMode.OneWay, propertyChanged: OnGenderOptionsChanged);
        public static readonly BindableProperty ShouldDisplayPredicateProperty = BindableProperty.Create(nameof(ShouldDisplayPredicate), typeof(Predicate<GenderOptionViewModel>), typeof(GenderSelectionView), null, BindingMode.OneWay, propertyChanged: OnPredicateChanged);
        /// <summary>
        /// The default "{0}" is handed to the view model unchanged when no name is set, while the
        /// help text defaults to null.
        /// </summary>
        public static readonly BindableProperty AccessibilityNameProperty = BindableProperty.Create(nameof(AccessibilityName), typeof(string), typeof(GenderSelectionView), "{0}", BindingMode.OneWay, propertyChanged: OnAccessibilityNameChanged);
        public static readonly BindableProperty AccessibilityHelpTextProperty = BindableProperty.Create(nameof(AccessibilityHelpText), typeof(string), typeof(GenderSelectionView), default(string), BindingMode.OneWay, propertyChanged: OnAccessibilityHelpTextChanged);

        /// <summary>
        /// Reads through to the inner element's context on every access and yields null when that
        /// context is not a GenderSelectionViewModel, which is why each callback below checks for
        /// null.
        /// </summary>
        private GenderSelectionViewModel viewModel => genderSelectionView.BindingContext as GenderSelectionViewModel;

        public GenderSelectionView()
        {
            // Must run first because genderSelectionView is created here; any callback fired
            // before the context is assigned below finds no view model and returns.
            InitializeComponent();

            // GenderOptions is not passed here, so it reaches the view model only through
            // OnGenderOptionsChanged.
            genderSelectionView.BindingContext = new GenderSelectionViewModel(Gender, AccessibilityName, AccessibilityHelpText, ShouldDisplayPredicate);
            viewModel.PropertyChanged += ViewModelChanged;
        }

        public string AccessibilityName
        {
            get => (string)GetValue(AccessibilityNameProperty);
            set => SetValue(AccessibilityNameProperty, value);
        }

        public string AccessibilityHelpText
        {
            get => (string)GetValue(AccessibilityHelpTextProperty);
            set => SetValue(AccessibilityHelpTextProperty, value);
        }

        public Predicate<GenderOptionViewModel> ShouldDisplayPredicate
        {
            get => (Predicate<GenderOptionViewModel>)GetValue(ShouldDisplayPredicateProperty);
            set => SetValue(ShouldDisplayPredicateProperty, value);
        }

        public Command<Manager.Gender> SelectedGenderCommand
        {
            get => (Command<Manager.Gender>)GetValue(SelectedGenderCommandProperty);
            set => SetValue(SelectedGenderCommandProperty, value);
        }

        public List<Manager.Gender> GenderOptions
        {
            get => (List<Manager.Gender>)GetValue(GenderOptionsProperty);
            set => SetValue(GenderOptionsProperty, value);
        }

        public Manager.Gender Gender
        {
            get => (Manager.Gender)GetValue(GenderProperty);
            set => SetValue(GenderProperty, value);
        }

        private void ViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof is resolved at compile time, so testing the name before the null check never
            // dereferences viewModel.
            if (e.PropertyName == nameof(viewModel.SelectedGender) && viewModel != null)
            {
                // SetValue raises OnGenderChanged only when the value differs, and that callback
                // then hands the view model the selection it already holds.
                Gender = viewModel.SelectedGender;

                // Runs after Gender is updated, so a command handler that reads the bound property
                // sees the new selection.
                SelectedGenderCommand?.Execute(viewModel.SelectedGender);
            }
        }

        private static void OnGenderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Update ASAP so it is correct when binding
            if (bindable is not GenderSelectionView view || view.viewModel == null)
            {
                return;
            }

            // view.Gender equals newValue here, since the callback runs after the stored value
            // changes.
            view.viewModel.TrySetSelectedGender(view.Gender);
        }

        private static void OnGenderOptionsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not GenderSelectionView view || view.viewModel == null)
            {
                return;
            }

            // Only assigning a new list fires this callback, so adding to or removing from the
            // same list instance does not reach the view model.
            view.viewModel.GenderOptions = view.GenderOptions;
        }
        private static void OnPredicateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not GenderSelectionView view || view.viewModel == null)
            {
                return;
            }

            // A null predicate is passed on as null.
            view.viewModel.ShouldDisplay = view.ShouldDisplayPredicate;
        }

        private static void OnAccessibilityNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not GenderSelectionView view || view.viewModel == null)
            {
                return;
            }

            // Keeps the view model's name in step after construction, since the constructor
            // captured only the default "{0}" or whatever was set before it ran.
            view.viewModel.AccessibilityName = view.AccessibilityName;
        }

        private static void OnAccessibilityHelpTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not GenderSelectionView view || view.viewModel == null)
            {
                return;
            }

            // Forwards the help text the same way, including null when the binding clears it.
            view.viewModel.AccessibilityHelpText = view.AccessibilityHelpText;
        }
    }
}
