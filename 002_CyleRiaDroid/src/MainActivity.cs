/*
 * Hosts the Xamarin.Forms app in a single Android activity: OnCreate initialises the UI libraries,
 * analytics and crash logging, then builds App with AndroidInitializer, whose RegisterTypes
 * supplies the Android implementations of the shared service interfaces to the Prism container.
 * Android lifecycle, back-button, permission and activity-result callbacks are then forwarded to
 * the Forms app, the pause and resume events, Xamarin.Essentials or the billing plugin.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using FFImageLoading.Forms.Platform;
using Plugin.CurrentActivity;
using Prism;
using Prism.Ioc;
using Rg.Plugins.Popup;
using CyleRia.Droid.Media;
using CyleRia.Droid.Services;
using CyleRia.Helpers;
using Xamarin.Forms;
using Plugin.InAppBilling;
using CyleRia.Contracts.Services;
using Sharpnado.Presentation.Forms.Droid;
using Com.Appsflyer;

namespace CyleRia.Droid
{
    //ResizeableActivity = true by Default in API 24
    [Activity(Label = "FenvaNex", Theme = "@style/MainTheme", ResizeableActivity = false, MainLauncher = false, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, LaunchMode = LaunchMode.SingleTask)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Created in OnCreate and read by OnBackPressed, so back handling relies on OnCreate
        /// having run.
        /// </summary>
        App _app = null;
        /// <summary>
        /// Static handle to the most recently created activity, assigned right after base.OnCreate.
        /// </summary>
        internal static MainActivity MainActivityInstance;

        /// <summary>
        /// Raised before base.OnPause, and like OnAppResume passes null event arguments.
        /// </summary>
        public event EventHandler OnAppPause;
        public event EventHandler OnAppResume;
        protected override void OnCreate(Bundle bundle)
        {
            // The tab and toolbar layouts are assigned before base.OnCreate so they are in place
            // when the base activity sets itself up.
            global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(bundle);

            MainActivityInstance = this;

            Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.Essentials.Platform.Init(this, bundle);
            UserDialogs.Init(() => this);

            Popup.Init(this, bundle);
            CachedImageRenderer.Init(false);

            UserDialogs.Init(() => this);
            SharpnadoInitializer.Initialize(loadFade: false, loadAnimations: false);

            CrossCurrentActivity.Current.Init(this, bundle);
            AppCenterHelper.SetupAppCenter();
            
            // Only phones are locked to portrait; the attribute's ConfigurationChanges keeps size
            // and orientation changes on other devices from recreating the activity.
            if (Xamarin.Forms.Device.Idiom == TargetIdiom.Phone)
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }

            AppsFlyerLib.Instance.StartTracking(this.Application, "APPSFLYER_DEV_KEY");

            // Every handler below logs through LogHelper; the Android one also marks the exception
            // handled and the task one marks it observed, so neither is rethrown.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
            // AndroidInitializer is how the shared App receives the platform services it resolves
            // through Prism.
            _app = new App(new AndroidInitializer());

            LoadApplication(_app);
        }

        void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            LogHelper.Error(e.Exception, "Android Environment Unhandled Exception");
            e.Handled = true;
        }

        void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            LogHelper.Error(e.Exception, "Task Scheduler Unobserved Task Exception");
            e.SetObserved();
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Non-Exception objects are ignored, because LogHelper.Error takes an Exception.
            if (e.ExceptionObject is Exception) {
                LogHelper.Error((Exception)e.ExceptionObject, "Current Domain Unhandled Exception");
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Purchase results arrive through this callback, so the billing plugin must receive
            // them here.
            InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
        }

        public override void OnBackPressed()
        {
            // GoBack decides whether the Forms app consumed the press; only when it returns true
            // does the default Android back behaviour run.
            if (_app.GoBack())
                base.OnBackPressed();
        }

        protected override void OnPause()
        {
            OnAppPause?.Invoke(this, null);
            base.OnPause();
        }

        protected override void OnResume()
        {
            OnAppResume?.Invoke(this, null);
            base.OnResume();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Xamarin.Essentials receives permission results first so its pending permission
            // requests can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }

    public class AndroidInitializer : IPlatformInitializer
    {
        /// <summary>
        /// RegisterSingleton shares one instance per container, while Register gives
        /// MediaSourceBuilder and AppsFlyerTrackerService a new instance on each resolve.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<CyleRia.Services.ILocalizeService, CyleRia.Droid.Services.LocalizeService>();
            containerRegistry.RegisterSingleton<Contracts.Services.IStorageService, CyleRia.Droid.Services.StorageService>();
            containerRegistry.RegisterSingleton<Contracts.Services.IExtendedAppService, CyleRia.Droid.Services.ExtendedAppService>();
            containerRegistry.RegisterSingleton<Contracts.Helpers.ITextWidthCalculator, CyleRia.Droid.Helpers.TextWidthCalculator>();
            containerRegistry.Register<Media.IMediaSourceBuilder, CyleRia.Droid.Media.MediaSourceBuilder>();
            containerRegistry.RegisterSingleton<Media.IMediaServer, CyleRia.Droid.Media.MediaServer>();
            containerRegistry.Register<ITrackerService, AppsFlyerTrackerService>();
            containerRegistry.RegisterSingleton<IFacebookTrackerService, FacebookTrackerService>();
        }
    }
}
