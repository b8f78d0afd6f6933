using Android.Graphics;
using Android.Text.Style;

namespace AppTurismo.Droid.Utils
{
    /// <summary>
    /// A typeface span that draws its text with a typeface loaded from the assets instead of a system family.
    /// </summary>
    public class CustomTypefaceSpan : TypefaceSpan
    {
        private readonly Typeface m_typeface;

        /// <summary>
        /// family goes to TypefaceSpan, and the loaded typeface is held alongside it.
        /// </summary>
        public CustomTypefaceSpan(string family, Typeface typeface) : base(family)
        {
            m_typeface = typeface;
        }
    }
}
