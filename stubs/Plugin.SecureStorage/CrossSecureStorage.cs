// Stand-in for Plugin.SecureStorage (not served here): only the members CyleRia calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.SecureStorage.Abstractions;

namespace Plugin.SecureStorage
{
    public static class CrossSecureStorage
    {
        public static ISecureStorage Current { get; } = new SecureStorageImplementation();
    }

    /// <summary>
    /// Keeps the values in securestorage.json in the app's data folder (read again when that
    /// folder changes). A null value removes the key.
    /// </summary>
    public class SecureStorageImplementation : ISecureStorage
    {
        private readonly object _gate = new object();

        private Dictionary<string, string> _values;

        private string _loadedFrom;

        public string GetValue(string key, string defaultValue = null)
        {
            lock (_gate)
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public void SetValue(string key, string value)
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
                // Values are written as plain indented JSON, unencrypted, where the library on
                // Android keeps them encrypted with the Android keystore.
                File.WriteAllText(temporary, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temporary, path, true);
            }
        }

        private static string FilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "securestorage.json");
        }

        private Dictionary<string, string> Load()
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
