// Stand-in for Realm (not served here): the configuration CyleRia opens its store with.
using System;
using System.IO;

namespace Realms
{
    public class RealmConfiguration
    {
        internal const string DefaultFileName = "default.realm.json";

        /// <summary>
        /// A null path means the default file in the app's data folder; a relative path is taken inside that
        /// folder. The folder is read here, when the configuration is made; it is created at the first save
        /// (unverified, since on Linux GetFolderPath answers "" for a folder that does not exist yet).
        /// </summary>
        public RealmConfiguration(string optionalPath)
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.DoNotVerify);
            var path = string.IsNullOrEmpty(optionalPath) ? DefaultFileName : optionalPath;
            DatabasePath = Path.GetFullPath(Path.Combine(folder, path));
        }

        /// <summary>
        /// When the file was saved with another SchemaVersion, its data is dropped instead of kept.
        /// </summary>
        public bool ShouldDeleteIfMigrationNeeded { get; set; }

        public ulong SchemaVersion { get; set; }

        internal string DatabasePath { get; }
    }
}
