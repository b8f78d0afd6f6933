/*
 * Reads and sets the current CultureInfo through an implementation supplied elsewhere.
 */
using System.Globalization;
using System.Resources;
using AppTurismo.Resources;

namespace AppTurismo.Interfaces
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
