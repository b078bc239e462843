/*
 * Supplies the Cast framework's options: it sets the receiver application id from a string literal
 * and adds no extra session providers.
 */
using Android.Content;
using Android.Gms.Cast.Framework;
using System.Collections.Generic;

namespace CyleRia.Droid
{
    [Android.Runtime.Register("CustomCastOptionsProvider")]
    public class CustomCastOptionsProvider : Java.Lang.Object, IOptionsProvider
    {
        public IList<SessionProvider> GetAdditionalSessionProviders(Context appContext)
        {
            // Returning null adds no session providers beyond the framework's own.
            return null;
        }

        public CastOptions GetCastOptions(Context appContext)
        {
            var appId = "CAST_RECEIVER_APP_ID";
            return new CastOptions.Builder().SetReceiverApplicationId(appId).Build();
        }
    }
}
