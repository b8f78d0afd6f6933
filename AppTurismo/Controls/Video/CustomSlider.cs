using Xamarin.Forms;

namespace AppTurismo.Controls.Video
{
    /// <summary>
    /// Slider that knows whether the user is dragging it (set by its renderer)
    /// </summary>
    public class CustomSlider : Slider
    {
        public CustomSlider()
        {
        }

        public CustomSlider(double min, double max, double val) : base(min, max, val)
        {
        }

        /// <summary>
        /// Read by MediaControlsBar: seeks are sent only while this is true, and player position
        /// updates are ignored while it is true.
        /// </summary>
        public bool IsSeeking { get; set; }
    }
}
