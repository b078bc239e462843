// Stands in for the Android head's AndroidInitializer (002_CyleRiaDroid MainActivity.cs): the platform services, made for this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CyleRia.Contracts.Helpers;
using CyleRia.Contracts.Services;
using CyleRia.Services;
using Prism;
using Prism.Ioc;

namespace CyleRia.AndroidHost
{
    /// <summary>
    /// Registers what AndroidInitializer registers. The media source builder and media server of
    /// the Android head (casting) have no contract in the shared app and are left out.
    /// </summary>
    public sealed class PlatformInitializer : IPlatformInitializer
    {
        private readonly PhoneConsole _console;

        public PlatformInitializer(PhoneConsole console)
        {
            _console = console;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(typeof(PhoneConsole), _console);
            containerRegistry.RegisterSingleton<ILocalizeService, LocalizeService>();
            containerRegistry.RegisterSingleton<IStorageService, StorageService>();
            containerRegistry.RegisterSingleton<IExtendedAppService, ExtendedAppService>();
            containerRegistry.RegisterSingleton<ITextWidthCalculator, TextWidthCalculator>();
            containerRegistry.Register<ITrackerService, TrackerService>();
            containerRegistry.RegisterSingleton<IFacebookTrackerService, SocialEventTrackerService>();
        }
    }

    /// <summary>
    /// The phone's language: the culture of this machine (en-US when it has none).
    /// </summary>
    public sealed class LocalizeService : ILocalizeService
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var culture = CultureInfo.CurrentUICulture;
            return string.IsNullOrEmpty(culture.Name) ? new CultureInfo("en-US") : culture;
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }

    /// <summary>
    /// The phone's storage, in the app's data folder: "external" stands for the SD card's app
    /// folder and "external-old" for the folder older versions used there.
    /// </summary>
    public sealed class StorageService : IStorageService
    {
        private static string DataFolder => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);

        public string GetExternalDirectory()
        {
            var path = Path.Combine(DataFolder, "external");
            Directory.CreateDirectory(path);
            return path;
        }

        public string GetExternalDirectoryOld()
        {
            var path = Path.Combine(DataFolder, "external-old");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Free bytes of the drive that holds the internal or the external folder.
        /// </summary>
        public long GetAvailableSpace(bool internalStorage = true)
        {
            var folder = internalStorage ? DataFolder : GetExternalDirectory();
            Directory.CreateDirectory(folder);
            return new DriveInfo(Path.GetFullPath(folder)).AvailableFreeSpace;
        }
    }

    /// <summary>
    /// Opening another app or the browser: printed.
    /// </summary>
    public sealed class ExtendedAppService : IExtendedAppService
    {
        private readonly PhoneConsole _console;

        public ExtendedAppService(PhoneConsole console)
        {
            _console = console;
        }

        public void OpenUrl(string appUrl, string webUrl)
        {
            _console.WriteLine("[open-url] " + appUrl + " (web: " + webUrl + ")");
        }
    }

    /// <summary>
    /// Width of text at 13sp Roboto, estimated.
    /// </summary>
    public sealed class TextWidthCalculator : ITextWidthCalculator
    {
        public double GetWidth(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }

            return TextMeasure.Width(text, 13);
        }
    }

    /// <summary>
    /// The install-attribution tracker of the Android head: each event printed.
    /// </summary>
    public sealed class TrackerService : ITrackerService
    {
        private readonly PhoneConsole _console;

        public TrackerService(PhoneConsole console)
        {
            _console = console;
        }

        public void TrackEvent(string eventName, Dictionary<string, string> parameters = null)
        {
            var details = parameters == null || parameters.Count == 0 ? string.Empty : " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}";
            _console.WriteLine("[tracker] " + eventName + details);
        }
    }

    /// <summary>
    /// The social network's app-event tracker: each event and purchase printed.
    /// </summary>
    public sealed class SocialEventTrackerService : IFacebookTrackerService
    {
        private readonly PhoneConsole _console;

        public SocialEventTrackerService(PhoneConsole console)
        {
            _console = console;
        }

        public void TrackEvent(string eventName)
        {
            _console.WriteLine("[social-tracker] " + eventName);
        }

        public void LogPurchase(double purchaseAmount, string currency)
        {
            _console.WriteLine("[social-tracker] purchase " + purchaseAmount.ToString(CultureInfo.InvariantCulture) + " " + currency);
        }
    }
}
