/*
 * Maps the Android default locale to a .NET CultureInfo. It tries the full tag first, then the
 * language alone, then English, and falls back to the invariant culture. SetLocale applies a
 * culture to the current thread and as the default for new threads.
 */
using System.Globalization;
using AppTurismo.Droid.Services;
using AppTurismo.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(Localize))]
namespace AppTurismo.Droid.Services
{
    /// <summary>
    /// The culture of the device's locale ("it_IT" -> it-IT, the language alone when .NET lacks the pair, else English).
    /// </summary>
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var locale = Java.Util.Locale.Default;
            // For example, "it_IT" becomes "it-IT". If .NET throws CultureNotFoundException for
            // that name, "it" is tried next.
            foreach (var name in new[] { locale.ToString().Replace("_", "-"), locale.Language, "en" })
            {
                try
                {
                    return new CultureInfo(name);
                }
                catch (CultureNotFoundException)
                {
                }
            }
            return CultureInfo.InvariantCulture;
        }

        public void SetLocale(CultureInfo ci)
        {
            // The thread defaults are set too, so threads started later also use this culture.
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = ci;
        }
    }
}
