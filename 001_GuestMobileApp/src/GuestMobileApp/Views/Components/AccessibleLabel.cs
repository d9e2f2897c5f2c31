using GuestMobileApp.Model;
using Xamarin.Forms;

namespace GuestMobileApp.Views.Components
{
    /// <summary>
    /// A label that tells accessibility services what role it plays.
    /// </summary>
    public class AccessibleLabel : Label
    {
        public static readonly BindableProperty RoleProperty = BindableProperty.Create(nameof(Role), typeof(RoleType), typeof(AccessibleLabel), RoleType.None);

        public RoleType Role { get => (RoleType)GetValue(RoleProperty); set => SetValue(RoleProperty, value); }
    }
}
