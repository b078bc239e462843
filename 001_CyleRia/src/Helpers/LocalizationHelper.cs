/*
 * On iOS and Android only, applies the device culture reported by the localization service to the
 * string resources and to the service's own locale. On other platforms, or when no
 * ILocalizeService comes back from the App container, nothing changes.
 */
using CyleRia.Services;
using CyleRia.Resources;

namespace CyleRia.Helpers
{
   public class LocalizationHelper
   {
        public static void SetupLocalization()
       {
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS || Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
           {
                var localizeService = (Xamarin.Forms.Application.Current as App)?.Container.Resolve(typeof(ILocalizeService)) as ILocalizeService;
                if (localizeService != null)
                {
                    var culture = localizeService.GetCurrentCultureInfo();
                    StringResource.Culture = culture;
                    localizeService.SetLocale(culture);
                    LogHelper.Debug($"Localication: {culture}");
                }
            }
        }
   }
}
