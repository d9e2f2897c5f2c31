/*
 * Label renderer for AccessibleLabel that maps accessibility settings to the native view in one of
 * two ways, chosen by OS version. On 9.0 and later it marks Header roles as native headings or
 * writes any other role's name as the automation name. Below 9.0 it builds a combined readout from
 * text, help text, role and name and keeps it in automationReadout. It refreshes that readout when
 * Text changes and hands it to accessibility services as the content description whenever node
 * info is initialized. Fonts come from BaseLabelRenderer.
 */
using System;
using Android.OS;
using Android.Provider;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.FastRenderers;
using GuestMobileApp.Droid.Util;
using GuestMobileApp.Views.Components;
using GuestMobileApp.Util;
using Xamarin.Essentials;
using Android.Views;
using Android.Content;
using GuestMobileApp.Model;
using Android.Views.Accessibility;

[assembly: ExportRenderer(typeof(GuestMobileApp.Views.Components.AccessibleLabel), typeof(GuestMobileApp.Droid.Renderers.AccessibleLabelRenderer))]
namespace GuestMobileApp.Droid.Renderers
{
    public class AccessibleLabelRenderer : BaseLabelRenderer
    {
        /// <summary>
        /// Filled only below OS 9.0, by OnElementChanged or a Text change; it stays empty on newer
        /// versions.
        /// </summary>
        string automationReadout = string.Empty;

        /// <summary>
        /// Constructor used when the runtime builds the managed peer from a Java handle; both
        /// arguments are ignored and the base is built on MainActivity.Context.
        /// </summary>
        public AccessibleLabelRenderer(IntPtr intPtr, Android.Runtime.JniHandleOwnership jniHandleOwnership) : base(MainActivity.Context)
        {
        }

        public AccessibleLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            // The cast is null for plain labels, so each later use of accessibleLabel checks for
            // null or falls back to RoleType.None.
            AccessibleLabel accessibleLabel = Element as AccessibleLabel;
            if (Control == null || Element == null)
                return;
                       

            var isInAccessibleTree = Xamarin.Forms.AutomationProperties.GetIsInAccessibleTree(Element);
            // When unset, the native importance and focusability stay as the base renderer left
            // them. True makes the label important and focusable for accessibility, and false
            // hides it.
            if(isInAccessibleTree != null)
            {
                ImportantForAccessibility = isInAccessibleTree.Value ? global::Android.Views.ImportantForAccessibility.Yes : global::Android.Views.ImportantForAccessibility.No;
                Focusable = isInAccessibleTree.Value;
            }

            // AccessibilityHeading is an API 28 property, hence the split: 9.0 or 10.0 take this
            // branch, and 8.1 falls to the readout branch.
            if (DeviceInfo.Version.CompareTo(Version.Parse("9.0")) >= 0)
            { 
                if ( accessibleLabel != null && accessibleLabel.Role != RoleType.None )
                {
                    // Header becomes a native heading; any other role overwrites the automation
                    // name with its enum name, replacing any name set earlier.
                    if ( accessibleLabel.Role == RoleType.Header)
                    {
                        AccessibilityHeading = true;
                    }
                    else
                        Xamarin.Forms.AutomationProperties.SetName(Element, accessibleLabel.Role.ToString());
                }
            }
            else
                automationReadout = AccessibilityUtil.CreateAutomationReadout(Element.Text, Xamarin.Forms.AutomationProperties.GetHelpText(Element), accessibleLabel?.Role ?? RoleType.None, Xamarin.Forms.AutomationProperties.GetName(Element));

        }


        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only Text changes trigger a rebuild here, and only below 9.0, where the readout is
            // used.
            if ( e.PropertyName == "Text")
            {
                AccessibleLabel accessibleLabel = Element as AccessibleLabel;
                if (accessibleLabel == null)
                    return;

                if (DeviceInfo.Version.CompareTo(Version.Parse("9.0")) < 0)
                    automationReadout = AccessibilityUtil.CreateAutomationReadout(Element.Text, Xamarin.Forms.AutomationProperties.GetHelpText(Element), accessibleLabel?.Role ?? RoleType.None, Xamarin.Forms.AutomationProperties.GetName(Element));
            }
        }

        public override void OnInitializeAccessibilityNodeInfo(AccessibilityNodeInfo info)
        {
            base.OnInitializeAccessibilityNodeInfo(info);
            // Below 9.0 the base-filled node's content description is replaced with the readout,
            // so screen readers announce the combined string instead of the bare text.
            if (DeviceInfo.Version.CompareTo(Version.Parse("9.0")) < 0)
                info.ContentDescription = automationReadout;
        }
    }
}
