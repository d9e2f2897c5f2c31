/*
 * Three pricing label styles: None is zero, Small is one and Medium is two.
 */
namespace GuestMobileApp.Views.Components
{
    public enum PricingLabelStyle
    {
        None,
        Small,
        Medium
    }
}
