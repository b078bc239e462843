/*
 * Gets the current culture and applies a given CultureInfo as the locale.
 */
using System.Globalization;

namespace CyleRia.Services
{
    public interface ILocalizeService
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
