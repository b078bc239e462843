/*
 * Reads platform and device details from the device-info plugin for reports and logs. It also
 * supplies a device id that stays the same on non-Android platforms, because the first value is
 * stored in Settings and reused.
 */
using Plugin.DeviceInfo;
using Plugin.SecureStorage;
using Xamarin.Forms;

namespace CyleRia.Helpers
{
    public static class DeviceInfoHelper
    {
        public static string DeviceType => Device.RuntimePlatform;
        
        public static string OsVersion => CrossDeviceInfo.Current.Version;

        /// <summary>
        /// Manufacturer and model joined by a space, with a trailing semicolon included in the
        /// text.
        /// </summary>
        public static string DeviceInfo =>
            $"{CrossDeviceInfo.Current.Manufacturer} {CrossDeviceInfo.Current.Model};";

        /// <summary>
        /// A field, not a property: it is read once when the class initializes, while the members
        /// above query the plugin on every access.
        /// </summary>
        public static string AppVersion = CrossDeviceInfo.Current.AppVersion;

        public static string DeviceId
        {
            get
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    return CrossDeviceInfo.Current.Id;
                }
                else
                {
                    // A blank stored value counts as missing; the plugin id is then stored and
                    // returned, so later reads return the stored value.
                    var deviceId = Settings.DeviceId;
                    if (string.IsNullOrWhiteSpace(deviceId))
                    {
                        deviceId = CrossDeviceInfo.Current.Id;
                        Settings.DeviceId = deviceId;
                        return deviceId;
                    }
                    else
                    {
                        return deviceId;
                    }
                }
            }
        }

        public static void LogDeviceInfo()
        {
            LogHelper.Debug($"App Build: {CrossDeviceInfo.Current.AppBuild}");
            LogHelper.Debug($"App Versions: {CrossDeviceInfo.Current.AppVersion}");
            LogHelper.Debug($"Device Name: {CrossDeviceInfo.Current.DeviceName}");
            LogHelper.Debug($"Idiom: {CrossDeviceInfo.Current.Idiom}");
            LogHelper.Debug($"Platform: {CrossDeviceInfo.Current.Platform}");
            LogHelper.Debug($"Version OS: {CrossDeviceInfo.Current.Version}");
            LogHelper.Debug($"Version Number OS: {CrossDeviceInfo.Current.VersionNumber}");
        }
    }
}
