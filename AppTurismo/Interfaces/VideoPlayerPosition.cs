using System;
namespace AppTurismo.Interfaces
{
    /// <summary>
    /// Posición de reproducción de un video: tiempo actual y duración total
    /// </summary>
    public class VideoPlayerPosition
    {
        public TimeSpan total;
        public TimeSpan current;

        /// <summary>
        /// The argument order is current then total, the reverse of the field order.
        /// </summary>
        public VideoPlayerPosition(TimeSpan current, TimeSpan total)
        {
            this.current = current;
            this.total = total;
        }
    }
}
