/*
 * Image with three bindable switches for pinch zoom, scrolling and double-tap zoom, each on by
 * default. This class only stores the switches; a platform renderer has to read them and do the
 * zooming.
 */
using Xamarin.Forms;

namespace AppTurismo.Controls
{
    /// <summary>
    /// Image the platform lets the user pinch, scroll and double-tap to zoom
    /// </summary>
    public class ZoomImage : Image
    {
        /// <summary>
        /// Each switch is a static BindableProperty, so it can be set from XAML, styles or
        /// bindings, and the CLR property only wraps GetValue and SetValue.
        /// </summary>
        public static readonly BindableProperty ZoomEnabledProperty = BindableProperty.Create(nameof(ZoomEnabled), typeof(bool), typeof(ZoomImage), true);

        public static readonly BindableProperty ScrollEnabledProperty = BindableProperty.Create(nameof(ScrollEnabled), typeof(bool), typeof(ZoomImage), true);

        public static readonly BindableProperty DoubleTapToZoomEnabledProperty = BindableProperty.Create(nameof(DoubleTapToZoomEnabled), typeof(bool), typeof(ZoomImage), true);

        public bool ZoomEnabled
        {
            get { return (bool)GetValue(ZoomEnabledProperty); }
            set { SetValue(ZoomEnabledProperty, value); }
        }

        public bool ScrollEnabled
        {
            get { return (bool)GetValue(ScrollEnabledProperty); }
            set { SetValue(ScrollEnabledProperty, value); }
        }

        public bool DoubleTapToZoomEnabled
        {
            get { return (bool)GetValue(DoubleTapToZoomEnabledProperty); }
            set { SetValue(DoubleTapToZoomEnabledProperty, value); }
        }
    }
}
