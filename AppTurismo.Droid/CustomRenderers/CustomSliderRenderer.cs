/*
 * Android slider renderer for CustomSlider that tints the progress track and thumb white and,
 * through the seek bar listener methods, sets the element's IsSeeking to true when touch tracking
 * starts and to false when it stops.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using AppTurismo.Controls.Video;
using AppTurismo.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomSlider), typeof(CustomSliderRenderer))]
namespace AppTurismo.Droid.CustomRenderers
{
    public class CustomSliderRenderer : SliderRenderer, SeekBar.IOnSeekBarChangeListener
    {
        /// <summary>
        /// Null when the new element is not a CustomSlider, which is why both tracking handlers
        /// check it first.
        /// </summary>
        CustomSlider _cs;
        public CustomSliderRenderer(Context context): base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                _cs = e.NewElement as Controls.Video.CustomSlider;
                // SrcIn keeps the drawable's shape and replaces its colour with white.
                Control.ProgressDrawable.SetColorFilter(new PorterDuffColorFilter(Xamarin.Forms.Color.FromHex("#ffffff").ToAndroid(), PorterDuff.Mode.SrcIn));
                Control.Thumb.SetColorFilter(Xamarin.Forms.Color.FromHex("#ffffff").ToAndroid(), PorterDuff.Mode.SrcIn);
            }
        }

        public void OnStartTrackingTouch(SeekBar seekBar)
        {
            if(_cs != null)
                _cs.IsSeeking = true;
        }

        public void OnStopTrackingTouch(SeekBar seekBar)
        {
            if (_cs != null)
                _cs.IsSeeking = false;
        }
    }
}
