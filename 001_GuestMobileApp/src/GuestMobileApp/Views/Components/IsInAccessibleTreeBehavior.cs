/*
 * Copies its own IsInAccessibleTree value onto the attached view's
 * AutomationProperties.IsInAccessibleTree, once when attached and again on every later change, so
 * the flag can be bound in XAML.
 */
using Xamarin.Forms;

namespace GuestMobileApp.Views.Components
{
    public class IsInAccessibleTreeBehavior: Behavior<View>
    {
        View view;

        /// <summary>
        /// Defaults to false, so attaching the behavior without setting the value takes the view
        /// out of the accessible tree.
        /// </summary>
        public static readonly BindableProperty IsInAccessibleTreeProperty =
            BindableProperty.Create("IsInAccessibleTree", typeof (bool), typeof (IsInAccessibleTreeBehavior), false, BindingMode.OneWay, null,
                OnAttachBehaviorChanged);

        public bool IsInAccessibleTree
        {
            get { return (bool) GetValue(IsInAccessibleTreeProperty); }
            set { SetValue(IsInAccessibleTreeProperty, value); }
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            view = bindable;

            bindable.SetValue(AutomationProperties.IsInAccessibleTreeProperty, IsInAccessibleTree);
        }

        private static void OnAttachBehaviorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            View view = (bindable as IsInAccessibleTreeBehavior)?.view;
            // Changes made before attachment are skipped here; OnAttachedTo applies the current
            // value at that point.
            if (view == null)
            {
                return;
            }
            bool isInAccessibleTree = (bool)newValue;

            view.SetValue(AutomationProperties.IsInAccessibleTreeProperty, isInAccessibleTree);
        }
    }
}
