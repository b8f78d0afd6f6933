/*
 * Keeps screen metrics in public static fields and derives scaling values from them against a
 * 384-unit-wide reference screen. All fields start at 0, so until they are assigned the multiplier
 * is 1.0 and proportional heights return the caller's default.
 */
using Xamarin.Forms;

namespace AppTurismo.Utility
{
    public static class ScreenSize
    {
        #region Properties

        public static int ScreenWidth;
        public static int ScreenHeight;
        public static float ScreenScaling;
        public static float ScreenDensity;

        private const double ReferenceWidth = 384.0;
        #endregion


        #region Public methods. Statics

        /// <summary>
        /// Returns an uniform size multiplier according to the reference device.
        /// </summary>
        public static double UniformSizeMultiplier
        {
            get
            {
                if ((ScreenWidth > 0) && (ScreenScaling > 0f))
                {
                    // Example: width 1440 at scaling 3 gives 1440 / (3 × 384) = 1.25.
                    return ((double)ScreenWidth) / (ScreenScaling * ReferenceWidth);
                }
                else
                {
                    return 1.0;
                }
            }
        }

        /// <summary>
        /// Calcola un'altezza proporzionale a delle dimensioni di riferimento
        /// </summary>
        /// <param name="width">Larghezza riferimento</param>
        /// <param name="height">Altezza riferimento</param>
        public static double GetProportionalHeight(double width, double height, double defaultValue)
        {
            try
            {
                // The int-by-float division is done in float. Example: 1080 at scaling 3 is 360,
                // and height 9 over width 16 gives 202.5. A zero scaling or zero width yields
                // infinity or NaN, which returns defaultValue.
                var proportionalHeight = (ScreenSize.ScreenWidth / ScreenSize.ScreenScaling) * (height / width);
                return double.IsNaN(proportionalHeight) || double.IsInfinity(proportionalHeight) ? defaultValue : proportionalHeight;
            }
            catch
            {
                return defaultValue;
            }
        }

        #endregion
    }
}
