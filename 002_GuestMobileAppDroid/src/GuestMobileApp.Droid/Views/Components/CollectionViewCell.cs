/*
 * Android ViewGroup that hosts the native view of one Xamarin.Forms view. Setting View creates or
 * reuses that view's renderer with the stored context and adds its native view as a child. Each
 * layout pass then lays out the Forms element at the cell's size, converted from pixels to
 * device-independent units, and lets the renderer update.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using GuestMobileApp.Droid.Util;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace GuestMobileApp.Droid.Views.Components
{
	public class CollectionViewCell : ViewGroup
    {
		/// <summary>
		/// Set only by the three Android constructors; the Java-handle constructor leaves it null.
		/// </summary>
		private Context context;
		private Xamarin.Forms.View view;
		private global::Android.Views.View nativeView;
		private IVisualElementRenderer renderer;
		DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
		public Xamarin.Forms.View View
		{
			set
			{
				this.view = value;
				this.SetSubView();
			}
			get
			{
				return this.view;
			}
		}

		public CollectionViewCell(Context context) : base(context)
		{ 
			this.Init(context);
		}

		public CollectionViewCell(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			this.Init(context);
		}

		public CollectionViewCell(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			this.Init(context);
		}

        public CollectionViewCell(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
		}

        private void Init(Context ctx)
		{
			this.context = ctx;
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			// View must be set before the first layout, because renderer is used without a check.
			// Pixel bounds are divided by density and truncated, so 1080 px at density 3 lays the
			// element out 360 units wide.
			this.renderer.Element.Layout(new Xamarin.Forms.Rectangle(0, 0, (int)((float)(r - l) / displayInfo.Density), (int)((float)(b - t) / displayInfo.Density)));
			this.renderer.UpdateLayout();
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Measuring is left to the base ViewGroup, which does not measure the hosted child.
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

		private void SetSubView()
		{
			// A previous child is removed and its renderer's view disposed before the new renderer
			// is attached, so the cell keeps one hosted view.
			if (this.nativeView != null)
			{
				this.RemoveView(this.nativeView);
				this.renderer.View.Dispose();
			}

			// GetOrCreateRendererWithContext returns the view's existing renderer if it has one,
			// and otherwise creates one with this context.
			this.renderer = this.view.GetOrCreateRendererWithContext(this.context);
			nativeView = this.renderer.View;
			this.AddView(this.nativeView);
		}
	}
}
