// Stand-in for Xamarin.Essentials (its served .NET build only throws): only the members CyleRia calls, for this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Keeps the values, as invariant text, in preferences.json in the app's data folder (read
    /// again when that folder changes). A null string removes the key; a missing or unreadable
    /// value gives the default.
    /// </summary>
    public static class Preferences
    {
        private static readonly object _gate = new object();

        private static Dictionary<string, string> _values;

        private static string _loadedFrom;

        public static string Get(string key, string defaultValue)
        {
            return Read(key) ?? defaultValue;
        }

        public static bool Get(string key, bool defaultValue)
        {
            return bool.TryParse(Read(key), out var value) ? value : defaultValue;
        }

        public static int Get(string key, int defaultValue)
        {
            return int.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public static long Get(string key, long defaultValue)
        {
            return long.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            Write(key, value);
        }

        public static void Set(string key, bool value)
        {
            Write(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void Set(string key, int value)
        {
            Write(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void Set(string key, long value)
        {
            Write(key, value.ToString(CultureInfo.InvariantCulture));
        }

        private static string Read(string key)
        {
            lock (_gate)
            {
                return Load().TryGetValue(key, out var value) ? value : null;
            }
        }

        private static void Write(string key, string value)
        {
            lock (_gate)
            {
                var values = Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }

                var path = FilePath();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var temporary = path + ".tmp";
                // Xamarin.Essentials keeps preferences in the platform store, such as
                // SharedPreferences on Android. This stub rewrites a whole JSON file on every Set.
                File.WriteAllText(temporary, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temporary, path, true);
            }
        }

        private static string FilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "preferences.json");
        }

        private static Dictionary<string, string> Load()
        {
            var path = FilePath();
            if (_values == null || _loadedFrom != path)
            {
                _values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                _loadedFrom = path;
            }

            return _values;
        }
    }
}
