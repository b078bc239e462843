/*
 * Holds app-wide values in one class: navigation and popup key strings, service addresses,
 * credential strings, catalog ids for home sections, input length limits, trial lengths and
 * analytics event names. Almost all are mutable static fields read at run time, so code that
 * assigns one changes it for every later reader; only the last nested class uses const. Field
 * initializers run once, in declaration order, when the class is first touched.
 */
using System.Collections.Generic;

namespace CyleRia.Helpers
{
    /// <summary>
    /// Not declared static, but it holds only static members, so it is used through the type name.
    /// </summary>
    public class ConstantHelper
    {
        /// <summary>
        /// Starts at zero, and any reader sees 0 until code elsewhere assigns a value.
        /// </summary>
        public static double NavigationBarHeight = 0;

        public static bool ShowCopyDeviceIdButton = false;
        
        /// <summary>
        /// Each key's value is the same text as its field name, so renaming a field leaves the key
        /// unchanged, while editing the string changes what callers must match.
        /// </summary>
        public static string ClassParameter = "ClassParameter";
        public static string FilterParameter = "FilterParameter";
        public static string KeywordSearchParameter = "KeywordSearchParameter";
        public static string SearchModeParameter = "SearchModeParameter";
        public static string FilterTargetTypeParameter = "FilterTargetTypeParameter";
        public static string ProgramParameter = "ProgramParameter";
        public static string ReviewsParameter = "ReviewsParameter";
        public static string BaseContentParameter = "BaseContentParameter";
        public static string MediaUrlParameter = "MediaUrlParameter";
        public static string UserModelParameter = "UserModelParameter";
        public static string NavigatedFromParameter = "NavigatedFromParameter";
        public static string NavigatingToParameter = "NavigatingToParameter";
        public static string ProgramCategoryParameter = "ProgramCategoryParameter";
        public static string GoalPageParameter = "GoalPageParameter";
        public static string PopupPageTypeParameter = "PopupPageTypeParameter";
        public static string NavigateToAfterLogin = "NavigateToAfterLogin";
        public static string CancelEditingProgileParameter = "CancelEditingProgileParameter";
        public static string UpdateFavoriteParameter = "UpdateFavoriteParameter";
        public static string NavigatedFromProgram = "NavigatedFromProgram";
        
        public static string BaseImageUrl = "https://media.classes.example/media/Protected/";
        public static string BaseProgramImageUrl = "https://media.classes.example/api-images";
        /// <summary>
        /// An interpolated string with no holes, so it is a plain literal; it is appended to the
        /// stream address below.
        /// </summary>
        public static string StreamFormat = $"(format=m3u8-aapl)";
        public static string BaseApiUrl = "https://api.classes.example";
        
        public static string ProgramSharingBaseUrl = "https://www.classes.example/Utilities/ProgramDisplay/tabid/359/prodid/";
        /// <summary>
        /// Built once from StreamFormat during type initialization. Because static initializers run
        /// top to bottom, StreamFormat must stay declared above this line; otherwise it would still
        /// be null here and the address would end without the format suffix. Reassigning
        /// StreamFormat later does not update this value.
        /// </summary>
        public static string YogaForBeginnersVideoUrl = $"https://mediaservice.classes.example/00000000-0000-0000-0000-000000000000/Styles-of-Yoga.ism/manifest{StreamFormat}";
        public static string YogaAboutWebSite = "https://www.classes.example/";
        public static string PrivacyPolicyWebSite = "https://www.classes.example/Footer/TermsofUse.aspx";
        public static string YogaShareApp = "https://join.classes.example/app/";

        public static string BaseZendeskUrl = "https://support.classes.example";

        public static string SuportUrl = "http://app.classes.example";

        public static string ManageAndroidSubscriptionUrl = "https://play.google.com/store/account/subscriptions";
        public static string ManageIOsSubscriptionUrl = "itms-apps://apps.apple.com/account/subscriptions";

        /// <summary>
        /// CustomHttpHandler adds this value as the AccessToken query parameter to any request that
        /// carries none.
        /// </summary>
        public static string PublicAccessToken = "YOUR_PUBLIC_ACCESS_TOKEN";

        public static string DeviceUsername = "!DEVICE!";
        
        public static string DeskConsumerKey = "YOUR_DESK_CONSUMER_KEY";
        public static string DeskConsumerKeySecret = "YOUR_DESK_CONSUMER_KEY_SECRET";
        public static string DeskTokenKey = "YOUR_DESK_TOKEN_KEY";
        public static string DeskTokenKeySecret = "YOUR_DESK_TOKEN_KEY_SECRET";

        public static string DownloadMediaType = "Download";
        public static string StreamMediaType = "Stream";

        public static int RequestTimeout = 20;

        public static int BeginnersProgramsId = 165;

        /// <summary>
        /// Pairs an id string with its display name; the same id and name appear as CategoryId 75
        /// in the first GoalItemsHelper entry, so both places need to change together.
        /// </summary>
        public static (string, string) ClassesForBeginnersStyleId = ("75", "Beginner Yoga");

        /// <summary>
        /// Each home section is an (id, title) pair with the id kept as a string, while
        /// ProgramsHomeSectionIds below uses int ids, so code reading the two lists cannot share
        /// one element type.
        /// </summary>
        public static List<(string, string)> ClassesHomeSectionIds = new List<(string, string)>
        {
            ("178", "Top Rated"),
            ("179", "What’s New"),
            ("180", "Audio Classes")
        };
        
        public static List<(int, string)> ProgramsHomeSectionIds = new List<(int, string)>
        {
            (181, "Popular Programs")
        };
        
        public static string MonthlySubscriptionId = "YOUR_MONTHLY_SUBSCRIPTION_ID";
        public static string YearlySubscriptionId = "YOUR_YEARLY_SUBSCRIPTION_ID";
        
        public static string AndroidStoreId = "YOUR_ANDROID_STORE_ID";
        public static string iOSStoreId = "YOUR_IOS_STORE_ID";

        public static string StartApplicationEvent = "Start application";
        public static string NavigatedVideoPlayerEvent = "Navigated to video player";
        public static string NavigatedAudioPlayerEvent = "Navigated to audio player";

        /// <summary>
        /// Length bounds for account fields; whether a bound is inclusive depends on the validation
        /// code that reads them.
        /// </summary>
        public static int MinUsernameLength = 5;
        public static int MaxUsernameLength = 100;
        public static int MaxDisplayNameLength = 128;
        public static int MaxFirstLastNameLength = 50;
        public static int MinPasswordLength = 7;
        public static int MaxPasswordLength = 50;

        /// <summary>
        /// Trial lengths in days, one per trial kind; BindingHelper's two trial-expired states name
        /// the same two kinds.
        /// </summary>
        public static int DeviceRegisteredTrialDays = 5;
        public static int UserRegisteredTrialDays = 15;

        /// <summary>
        /// Popup keys follow the same rule as the navigation keys: each value equals its field
        /// name.
        /// </summary>
        public static string AccessPopupPage = "AccessPopupPage";
        public static string ChangePasswordPopupPage = "ChangePasswordPopupPage";
        public static string RatingRequestPopupPage = "RatingRequestPopupPage";
        public static string SubscribeForChallengePopup = "SubscribeForChallengePopup";
        public static string NeedAccountToAccessPopup = "NeedAccountToAccessPopup";
        public static string NeedTrialOrSubAccessPopup = "NeedTrialOrSubAccessPopup";
        public static string NeedAccountToProceedPopup = "NeedAccountToProceedPopup";
        public static string JoinNowPopup = "JoinNowPopup";
        public static string DownloadsLimitPopup = "DownloadsLimitPopup";
        public static string RegistrationCompletePopup = "RegistrationCompletePopup";
        public static string RatingRequestAskPopup = "RatingRequestAskPopup";
        public static string RatingRequestRatePopup = "RatingRequestRatePopup";
        public static string RatingRequestSupportPopup = "RatingRequestSupportPopup";

        /// <summary>
        /// Provider name strings, each equal to its field name.
        /// </summary>
        public static string Google = "Google";
        public static string Apple = "Apple";

        /// <summary>
        /// Event name strings in lower case with underscores; here the value is not the field name,
        /// so matching an event by its text means matching the value.
        /// </summary>
        public static class TrackerEvents
        {
            public static string FG_APP_OPENED = "fg_app_opened";
            public static string FG_TRAIL_FIVEDAY = "fg_trail_fiveday";
            public static string FG_INITIATE_SIGNUP = "fg_initiate_signup";
            public static string FG_COMPLETE_SIGNUP = "fg_complete_signup";
            public static string FG_USERNAME_SIGNIN = "fg_username_signin";
            public static string FG_TRAIL_FIFTEENDAY = "g_trail_fifteenday";
            public static string FG_VIEW_DASHBOARD = "fg_view_dashboard";
            public static string FG_PREMIUM_INITIATE = "fg_premium_initiate";
            public static string FG_PREMIUM_COMPLETE = "fg_premium_complete";
            public static string FG_CLASSES_FILTER = "fg_classes_filter";
            public static string AF_PROGRAM_CLASSES = "af_program_classes";
            public static string AF_PROGRAM_PLAYVIDEO = "af_program_playvideo";
            public static string AF_ACCOUNT_UPDATEPROFILE = "af_account_updateprofile";
            public static string AF_CLASSES_PLAYVIDEO = "af_classes_playvideo";
            public static string AF_PROGRAM_REVIEW = "af_program_review";
            public static string AF_PROGRAM_POSTREVIEW = "af_program_postreview";
            public static string AF_PROGRAM_NOTES = "af_program_notes";
            public static string AF_CLASSES_REVIEW = "af_classes_review";
            public static string AF_CLASSES_POSTREVIEW = "af_classes_postreview";
            
            /// <summary>
            /// Parameter names for those events; unlike the event names, they use spaces between
            /// words.
            /// </summary>
            public static class Parameters
            {
                public static string CLASS_NAME = "class name";
                public static string RATING_VALUE = "rating value";
                public static string PROGRAM_NAME = "program name";
                public static string EMAIL_ADDRESS = "email address";
                public static string CLASSES_NAME = "classes name";
                public static string STYLE = "style";
                public static string TEACHER = "teacher";
                public static string LENGTH = "length";
                public static string LEVEL = "level";
                public static string INTENSITY = "intensity";
                public static string FOCUS = "focus";
                public static string MEDIA = "media";
                public static string PREMIUM_SERVICE_TYPE = "premium service type";
                public static string TIME_PERIOD = "time period";
                public static string CURRENT_DATE = "current date";
            }
        }

        /// <summary>
        /// These are const, so their values are copied into each use at compile time, and changing
        /// one takes effect only after the code that uses it is recompiled.
        /// </summary>
        public static class FacebookAppEvents
        {
            public const string SubscriptionPurchased = "subscription_purchased";
            public const string UserTrialStart = "user_trial_start";
            public const string UserRegisters = "user_registers";
            public const string USD = "USD";
        }
    }
}
