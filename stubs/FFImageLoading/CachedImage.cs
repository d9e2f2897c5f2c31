// Stand-in for FFImageLoading.Forms.CachedImage: an image view that holds its source and display options.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        /// <summary>
        /// No OnMeasure override reads this flag here, unlike the library's CachedImage, which uses
        /// it when measuring.
        /// </summary>
        public static bool FixedOnMeasureBehavior { get; set; } = true;

        public static readonly BindableProperty SourceProperty = Create(nameof(Source), typeof(ImageSource), null);
        public static readonly BindableProperty AspectProperty = Create(nameof(Aspect), typeof(Aspect), Aspect.AspectFit);
        public static readonly BindableProperty FadeAnimationEnabledProperty = Create(nameof(FadeAnimationEnabled), typeof(bool), true);
        public static readonly BindableProperty FadeAnimationForCachedImagesProperty = Create(nameof(FadeAnimationForCachedImages), typeof(bool), true);
        public static readonly BindableProperty DownsampleWidthProperty = Create(nameof(DownsampleWidth), typeof(double), 0d);
        public static readonly BindableProperty DownsampleHeightProperty = Create(nameof(DownsampleHeight), typeof(double), 0d);
        public static readonly BindableProperty DownsampleToViewSizeProperty = Create(nameof(DownsampleToViewSize), typeof(bool), false);
        public static readonly BindableProperty DownsampleUseDipUnitsProperty = Create(nameof(DownsampleUseDipUnits), typeof(bool), false);

        static BindableProperty Create(string name, System.Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(CachedImage), defaultValue);

        /// <summary>
        /// Source is only stored; the library loads, caches and shows it through platform
        /// renderers, which this stub lacks.
        /// </summary>
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public bool FadeAnimationEnabled { get => (bool)GetValue(FadeAnimationEnabledProperty); set => SetValue(FadeAnimationEnabledProperty, value); }
        public bool FadeAnimationForCachedImages { get => (bool)GetValue(FadeAnimationForCachedImagesProperty); set => SetValue(FadeAnimationForCachedImagesProperty, value); }
        public double DownsampleWidth { get => (double)GetValue(DownsampleWidthProperty); set => SetValue(DownsampleWidthProperty, value); }
        public double DownsampleHeight { get => (double)GetValue(DownsampleHeightProperty); set => SetValue(DownsampleHeightProperty, value); }
        public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }
        public bool DownsampleUseDipUnits { get => (bool)GetValue(DownsampleUseDipUnitsProperty); set => SetValue(DownsampleUseDipUnitsProperty, value); }
    }
}
