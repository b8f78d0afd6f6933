/*
 * Caches typefaces by asset path, which is the part of the font family before '#'. The first
 * request for a path creates the typeface from the assets. Later requests return the cached
 * object, including Typeface.Default stored after a failed load.
 */
using System.Collections.Generic;
using Android.Content.Res;
using Android.Graphics;

namespace AppTurismo.Droid.Utils
{
    /// <summary>
    /// Loads (once) the typeface of a Forms Android font family such as "Fonts/OpenSans-Light.ttf#OpenSans-Light" from the assets.
    /// </summary>
    public static class FontLoader
    {
        private static readonly Dictionary<string, Typeface> s_fonts = new Dictionary<string, Typeface>();

        public static Typeface LoadFont(string fontFamily, AssetManager assets)
        {
            // A family without '#' is used whole as the asset path.
            var path = fontFamily.Split('#')[0];
            if (!s_fonts.TryGetValue(path, out var typeface))
            {
                try
                {
                    typeface = Typeface.CreateFromAsset(assets, path);
                }
                catch (Java.Lang.RuntimeException)
                {
                    // The fallback is cached as well, so a path that fails to load is not tried
                    // again.
                    typeface = Typeface.Default;
                }
                s_fonts[path] = typeface;
            }
            return typeface;
        }
    }
}
