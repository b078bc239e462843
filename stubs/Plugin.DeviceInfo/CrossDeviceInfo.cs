// Stand-in for Plugin.DeviceInfo (not served here): only the members CyleRia calls.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Plugin.DeviceInfo.Abstractions;
using Xamarin.Forms;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    /// <summary>
    /// This machine's values, reported as the Android device the host stands in for.
    /// </summary>
    public class DeviceInfoImplementation
    {
        private static readonly object _gate = new object();

        /// <summary>
        /// A GUID kept in deviceid.txt in the app's data folder, made on first use.
        /// </summary>
        public string Id
        {
            get
            {
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "deviceid.txt");
                lock (_gate)
                {
                    if (File.Exists(path) && Guid.TryParse(File.ReadAllText(path).Trim(), out var stored))
                    {
                        return stored.ToString();
                    }

                    var id = Guid.NewGuid().ToString();
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, id);
                    return id;
                }
            }
        }

        /// <summary>
        /// Read from the host's DMI files, else the OS description, where the library on Android
        /// gives the device model.
        /// </summary>
        public string Model => ReadMachineFile("product_name") ?? RuntimeInformation.OSDescription;

        public string Manufacturer => ReadMachineFile("sys_vendor") ?? "Unknown";

        public string DeviceName => Environment.MachineName;

        public string Version => VersionNumber.ToString();

        public Version VersionNumber => Environment.OSVersion.Version;

        public string AppVersion => AppAssemblyVersion().ToString(3);

        /// <summary>
        /// The app assembly's revision number, where the library on Android gives the package's
        /// version code.
        /// </summary>
        public string AppBuild => AppAssemblyVersion().Revision.ToString();

        /// <summary>
        /// The idiom the host gave Xamarin.Forms.
        /// </summary>
        public Idiom Idiom
        {
            get
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Phone:
                        return Idiom.Phone;
                    case TargetIdiom.Tablet:
                        return Idiom.Tablet;
                    case TargetIdiom.Desktop:
                        return Idiom.Desktop;
                    default:
                        return Idiom.Unknown;
                }
            }
        }

        /// <summary>
        /// Always Android here, whatever system the host runs; the library reports the platform it
        /// actually runs on.
        /// </summary>
        public Platform Platform => Platform.Android;

        private static string ReadMachineFile(string name)
        {
            try
            {
                var path = Path.Combine("/sys/class/dmi/id", name);
                var text = File.Exists(path) ? File.ReadAllText(path).Trim() : null;
                return string.IsNullOrEmpty(text) ? null : text;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Version AppAssemblyVersion()
        {
            var assembly = Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly();
            return assembly?.GetName().Version ?? new Version(0, 0, 0, 0);
        }
    }
}
