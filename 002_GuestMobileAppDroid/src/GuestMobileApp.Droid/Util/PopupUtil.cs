/*
 * Android implementation of IPopupUtil: it launches PopupActivity for fullscreen popups and
 * attaches Forms views as native overlays inside a target view's native ViewGroup. The current
 * popup activity is kept behind a lock, and replacing or closing it finishes the old one. Overlay
 * changes are posted to the main thread and tracked in a map from Forms view to native view, so
 * Close and CloseAll can detach them. ViewExtensions supplies the renderer lookup-or-create that
 * turns Forms views into native views.
 */
using Android.Content;
using System;
using System.Collections.Generic;
using GuestMobileApp.Configuration;
using GuestMobileApp.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;
using Android.OS;
using System.Reflection;
using GuestMobileApp.Views.Util;
using View = Xamarin.Forms.View;
using Context = Android.Content.Context;

namespace GuestMobileApp.Droid.Util
{
    public class PopupUtil : IPopupUtil
    {
        private PopupActivity popup;
        public PopupActivity Popup
        {
            get
            {
                lock (popupLock)
                {
                    return popup;
                }
            }
            // Assigning a new popup, or null, finishes the one held before, so at most one popup
            // activity is tracked.
            set
            {
                lock (popupLock)
                {
                    if (popup != null)
                    {
                        popup.Finish();
                    }
                    popup = value;
                }
            }
        }

        private readonly object popupLock = new object();

        /// <summary>
        /// Read and written only inside main-thread callbacks, so it takes no lock.
        /// </summary>
        private readonly Dictionary<View, Android.Views.View> currentOverlays = new Dictionary<View, Android.Views.View>();

        private readonly Context context;

        public PopupUtil(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// True while a popup activity is recorded; AlertUtil checks it to choose the popup as the
        /// dialog host.
        /// </summary>
        public bool IsPresentingFullscreenPopup => popup != null;

        public void PresentFullscreen(string title, Type type, params string[] args)
        {
            // The injected Context must be an Activity, because StartActivity is called on it.
            var activity = context as Android.App.Activity;

            var popupIntent = new Intent(activity.ApplicationContext, typeof(PopupActivity));
            var extras = new Bundle();
            var typeInfo = type.GetTypeInfo();
            extras.PutString("title", title);
            // The page type travels as its assembly's short name and full type name, because a
            // Bundle holds only simple values such as strings.
            extras.PutString("assembly", typeInfo.Assembly.GetName().Name);
            extras.PutString("class", type.FullName);
            extras.PutStringArray("args", args);
            popupIntent.PutExtras(extras);
            activity.StartActivity(popupIntent);
        }

        public View PresentOverlay(View view, View target)
        {
            // The work is queued, so the view may not be attached yet when the caller receives it.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (view != null && target != null)
                {
                    var targetBounds = target.Bounds;
                    var nativeParenView = target.GetOrCreateRendererWithContext(context).View as ViewGroup;
                    if (nativeParenView != null)
                    {
                        // The overlay is laid out at the target's bounds and added as a child of
                        // the target's native group; a target whose native view is not a ViewGroup
                        // gets no overlay.
                        var overlayRenderer = view.GetOrCreateRendererWithContext(context, targetBounds);
                        var nativeOverlayView = overlayRenderer.View;
                        nativeParenView.AddView(nativeOverlayView);
                        // Presenting the same view again replaces its entry with the newer native
                        // view.
                        currentOverlays[view] = nativeOverlayView;
                    }
                }
            });
            return view;
        }

        public View PresentActivityIndicatorOverlay(View target)
        {
            var overlay = new ActivityIndicatorOverlayView();
            PresentOverlay(overlay, target);
            return overlay;
        }


        public void Close(View view)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Views that were never presented, or are already closed, are ignored.
                if (currentOverlays.ContainsKey(view))
                {
                    var nativeView = currentOverlays[view];
                    nativeView.RemoveFromParent();
                    currentOverlays.Remove(view);
                }
            });
        }

        public void CloseAll()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lock (popupLock)
                {
                    popup?.Finish();
                    popup = null;
                }

                foreach (var nativeView in currentOverlays.Values)
                {
                    nativeView.RemoveFromParent();
                }
                currentOverlays.Clear();
            });
        }
    }

    public static class ViewExtensions
    {
        public static Xamarin.Forms.Platform.Android.IVisualElementRenderer GetOrCreateRendererWithContext(
            this VisualElement element,
            Context context,
            Rectangle? rectangle = null)
        {
            // Reuses an existing renderer; otherwise it creates one with the given context and
            // binds the element to it before layout.
            var renderer = Platform.GetRenderer(element);
            
            if (renderer == null)
            {
                renderer = Platform.CreateRendererWithContext(element, context);
                renderer.SetElement(element);
            }

            if (rectangle != null)
            {
                element.Layout(rectangle.Value);
            }
            renderer.UpdateLayout();

            return renderer;
        }

        [Obsolete("Use GetOrCreateRendererWithContext instead.")]
        public static Xamarin.Forms.Platform.Android.IVisualElementRenderer GetOrCreateRenderer(this VisualElement element, Rectangle? rectangle = null)
        {
            var renderer = Platform.GetRenderer(element);

            if (renderer == null)
            {
                renderer = Platform.CreateRenderer(element);
                renderer.SetElement(element);
            }

            if (rectangle != null)
            {
                element.Layout(rectangle.Value);
            }
            renderer.UpdateLayout();

            return renderer;
        }
    }

}
