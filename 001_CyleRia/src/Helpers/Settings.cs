/*
 * Persists app settings as static properties. Ordinary values go through Xamarin.Essentials
 * Preferences under the property's own name, while the password, device id and tokens go through
 * the secure storage plugin. Dates are stored as ticks through GetDateTime and SetDateTime. A few
 * setters also write a debug line through LogHelper.
 */
using System;
using Newtonsoft.Json;
using Plugin.SecureStorage;
using Plugin.SecureStorage.Abstractions;
using Xamarin.Essentials;
using CyleRia.Models.Enums;

namespace CyleRia.Helpers
{
    public static class Settings
    {
		/// <summary>
		/// Looks up CrossSecureStorage.Current on every access rather than keeping a reference.
		/// </summary>
		private static ISecureStorage SecureSettings => CrossSecureStorage.Current;

        public static bool CanUseCellularForDownloading
        {
            get => Preferences.Get(nameof(CanUseCellularForDownloading), false);
            set
            {
                Preferences.Set(nameof(CanUseCellularForDownloading), value);
                LogHelper.Debug($"{nameof(CanUseCellularForDownloading)} {value}");
            }
        }

		public static bool StoreDateOnCd
		{
			get => Preferences.Get(nameof(StoreDateOnCd), false);
			set
			{
				Preferences.Set(nameof(StoreDateOnCd), value);
				LogHelper.Debug($"{nameof(StoreDateOnCd)} {value}");
			}
		}

		public static bool? IsNewToYoga
		{
			// Stored as a JSON string so that true, false and null all survive in a string
			// preference.
			get => JsonConvert.DeserializeObject<bool?>(Preferences.Get(nameof(IsNewToYoga), string.Empty));
			set
			{
				Preferences.Set(nameof(IsNewToYoga), JsonConvert.SerializeObject(value));
				LogHelper.Debug($"{nameof(IsNewToYoga)} {value}");
			}
		}

        public static string Username
        {
            get => Preferences.Get(nameof(Username), null);
            set => Preferences.Set(nameof(Username), value);
        }

		private static string _password;

		public static string Password
		{
			// The getter prefers the value cached in memory during this run and falls back to
			// secure storage. The setter always caches the value, but persists it only when
			// LoginAutomatically is already true; otherwise it overwrites the stored copy with an
			// empty string. LoginAutomatically must therefore be set before Password for the value
			// to survive a restart.
			get {
				if (!string.IsNullOrWhiteSpace(_password))
				{
					return _password;
				}
				return SecureSettings.GetValue(nameof(Password), null);
				}
            set
            {
				_password = value;
				if (LoginAutomatically)
				{
					SecureSettings.SetValue(nameof(Password), value);
				}
				else
				{
					SecureSettings.SetValue(nameof(Password), string.Empty);
				}
            }
        }

        public static AccessStateEnum AccessState
        {
            // Stored as the enum member's name. A missing key yields Unknown, and Enum.Parse
            // throws if the stored text is not a member name.
            get => (AccessStateEnum)Enum.Parse(typeof(AccessStateEnum), Preferences.Get(nameof(AccessState), AccessStateEnum.Unknown.ToString()));
            set => Preferences.Set(nameof(AccessState), value.ToString());
        }

        public static int DaysRemaining
        {
            get => Preferences.Get(nameof(DaysRemaining), 0);
            set => Preferences.Set(nameof(DaysRemaining), value);
        }

		public static string DeviceId
		{
			get => SecureSettings.GetValue(nameof(DeviceId), null);
			set => SecureSettings.SetValue(nameof(DeviceId), value);
		}

		/// <summary>
		/// Call this method to reset all settins when new user logges in
		/// </summary>
		internal static void NewUserReset()
		{
			// Only the subscription token and its expiry are cleared; every other setting,
			// including review counters and credentials, carries over.
			SubscriptionToken = string.Empty;
			SubscriptionExpirationDate = DateTime.MinValue;
		}

		#region Review settings
        public static DateTime LastTimeRequestedReview
        {
            get => GetDateTime(nameof(LastTimeRequestedReview));
            set => SetDateTime(nameof(LastTimeRequestedReview), value);
        }

        /// <summary>
        /// ReviewRequest toggles this between 0 and 1 to alternate the native prompt and the popup
        /// on iOS.
        /// </summary>
        public static int LastRequestedReviewType
        {
            get => Preferences.Get(nameof(LastRequestedReviewType), 0);
            set => Preferences.Set(nameof(LastRequestedReviewType), value);
        }

        /// <summary>
        /// ReviewRequest increments this each time it asks; once the value is above 4, no further
        /// requests are made.
        /// </summary>
        public static int RequestedReviewNumber
        {
            get => Preferences.Get(nameof(RequestedReviewNumber), 0);
            set => Preferences.Set(nameof(RequestedReviewNumber), value);
        }

        public static int NumPlayedClasses
        {
            get => Preferences.Get(nameof(NumPlayedClasses), 0);
            set => Preferences.Set(nameof(NumPlayedClasses), value);
        }

        public static bool UserHasSelectedReview
        {
            get => Preferences.Get(nameof(UserHasSelectedReview), false);
            set => Preferences.Set(nameof(UserHasSelectedReview), value);
        }

        public static bool ShouldShowFilterHint
        {
            get => Preferences.Get(nameof(ShouldShowFilterHint), true);
            set
            {
                Preferences.Set(nameof(ShouldShowFilterHint), value);
                LogHelper.Debug($"{nameof(ShouldShowFilterHint)} {value}");
            }
        }
		#endregion

		public static string PrivateAccessToken
		{
			get => SecureSettings.GetValue(nameof(PrivateAccessToken), null);
			set => SecureSettings.SetValue(nameof(PrivateAccessToken), value);
		}

		public static string SubscriptionToken
		{
			get => SecureSettings.GetValue(nameof(SubscriptionToken), null);
			set => SecureSettings.SetValue(nameof(SubscriptionToken), value);
        }

        public static DateTime TokenExpirationDate
        {
            get => GetDateTime(nameof(TokenExpirationDate));
            set => SetDateTime(nameof(TokenExpirationDate), value);
        }

        public static DateTime SubscriptionExpirationDate
        {
            get => GetDateTime(nameof(SubscriptionExpirationDate));
            set => SetDateTime(nameof(SubscriptionExpirationDate), value);
        }

        public static bool LoginAutomatically
        {
            get => Preferences.Get(nameof(LoginAutomatically), false);
            set => Preferences.Set(nameof(LoginAutomatically), value);
        }

        public static string PurchasingUsername
        {
            get => Preferences.Get(nameof(PurchasingUsername), string.Empty);
            set => Preferences.Set(nameof(PurchasingUsername), value);
        }

        public static string PurchasingProductId
        {
            get => Preferences.Get(nameof(PurchasingProductId), string.Empty);
            set => Preferences.Set(nameof(PurchasingProductId), value);
        }

        static DateTime GetDateTime(string name)
        {
            // A missing key gives 0 ticks, which is DateTime.MinValue with unspecified kind.
            // Values written by SetDateTime are negative and come back as UTC; a non-negative
            // stored value is read as raw ticks with no kind.
            var ticks = Preferences.Get(name, 0L);
            if (ticks >= 0L)
            {
                return new DateTime(ticks);
            }

            return new DateTime(-ticks, DateTimeKind.Utc);
        }
        static void SetDateTime(string name, DateTime value)
        {
            // The value is negated so it reads back as UTC. For example, a moment of T UTC ticks
            // is stored as -T, and GetDateTime turns it back into UTC with T ticks.
            Preferences.Set(name, -value.ToUniversalTime().Ticks);
        }
    }
}
