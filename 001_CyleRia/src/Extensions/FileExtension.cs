/*
 * Manages the app's downloaded media files on disk: it picks the media folder on internal or
 * external storage, maps each FileModel's URI to a stable file name there, and downloads,
 * measures, deletes and moves those files. Nearly every path goes through GetFolderPath, which
 * reads Settings.StoreDateOnCd. When external storage is asked for but unavailable, GetFolderPath
 * shows an alert and switches that setting to false. FullPathForFile builds on it and also
 * rewrites FileModel.Name, so the per-file helpers, the download and the playback lookup all agree
 * on one location for a given URI. The two moving routines check the storage service, write
 * permission and free space before touching files.
 */
using Prism.Ioc;
using Acr.UserDialogs;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Models.Views;
using Xamarin.Essentials;

namespace CyleRia.Extensions
{
    public static class FileExtension
    {
        /// <summary>
        /// Subfolder name appended to both the external directory and LocalApplicationData;
        /// CheckAndMoveFilesFromOldExtStoragePathToNew also appends it to the old external
        /// directory.
        /// </summary>
        private static string MediaFolder = "YogaMedia";

        /// <summary>
        /// Goes through FullPathForFile, so even an existence check creates the media folder and
        /// rewrites file.Name.
        /// </summary>
        public static bool IsFileExist(this FileModel file)
        {
            return File.Exists(file.FullPathForFile());
        }

        /// <summary>
        /// Returns 0 for a missing file, which a caller cannot tell apart from an empty one.
        /// </summary>
        public static long FileSize(this FileModel file)
        {
            if (!File.Exists(file.FullPathForFile()))
            {
                return 0;
            }

            return new System.IO.FileInfo(file.FullPathForFile()).Length;
        }

        /// <summary>
        /// A missing file is ignored; the path is resolved twice, once inside IsFileExist and once
        /// here.
        /// </summary>
        public static void DeleteFile(this FileModel file)
        {
            if (file.IsFileExist())
            {
                File.Delete(file.FullPathForFile());
            }
        }

        /// <summary>
        /// Sums only the top-level files of the folder chosen by fromSD; subfolders are not counted
        /// and a missing folder gives 0. Asking for the external folder when it is unavailable
        /// falls back to the internal one and clears the setting, through GetFolderPath.
        /// </summary>
        public static long AllMediaFileSize(bool fromSD)
        {
            long allFileSize = 0;

            var folderPath = GetFolderPath(fromSD);

            if (!Directory.Exists(folderPath))
            {
                return allFileSize;
            }

            var folder = new System.IO.DirectoryInfo(folderPath);

            foreach (System.IO.FileInfo file in folder.GetFiles())
            {
                allFileSize += file.Length;
            }

            return allFileSize;
        }

        /// <summary>
        /// Deletes the top-level files in the folder for the current setting only; the other
        /// storage location and any subfolders are left as they are.
        /// </summary>
        public static void RemoveAllMediaFiles()
        {
            var folderPath = GetFolderPath(Settings.StoreDateOnCd);

            if (!Directory.Exists(folderPath))
            {
                return;
            }

            var folder = new System.IO.DirectoryInfo(folderPath);

            foreach (System.IO.FileInfo file in folder.GetFiles())
            {
                file.Delete();
            }
        }

        /// <summary>
        /// Acts only when the setting asks for external storage and the storage service resolves;
        /// otherwise it returns true having done nothing. It moves every file from the old external
        /// directory's media folder into the current one. It returns false after an alert or log
        /// when storage is missing, permission is refused, space is short or any step throws.
        /// </summary>
        public static async Task<bool> CheckAndMoveFilesFromOldExtStoragePathToNew()
        {
            try
            {
                LogHelper.Debug("Start CheckAndMoveFilesFromOldExtStoragePathToNew");

                if (Settings.StoreDateOnCd)
                {
                    if ((App.Current as App)?.Container.Resolve(typeof(IStorageService)) is IStorageService storageService)
                    {
                        if (Settings.StoreDateOnCd && storageService.GetExternalDirectory() == null)
                        {
                            LogHelper.Error(new Exception("External storage is not available"));
                            return false;
                        }

                        var permissionSuccess = true;
                        var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                        if (status != PermissionStatus.Granted)
                        {
                            status = await Permissions.RequestAsync<Permissions.StorageWrite>();

                            if (status != PermissionStatus.Granted)
                            {
                                permissionSuccess = false;
                            }
                        }

                        if (!permissionSuccess)
                        {
                            UserDialogs.Instance.Alert("Cannot access external storage");
                            return false;
                        }

                        // With the setting true here, both calls get false: the service's
                        // available-space figure for false is compared with the total size of the
                        // internal media folder.
                        var availableSpaceOnCd = storageService.GetAvailableSpace(!Settings.StoreDateOnCd);
                        var allMediaFileSizeOnDevice = AllMediaFileSize(!Settings.StoreDateOnCd);

                        if (availableSpaceOnCd < allMediaFileSizeOnDevice)
                        {
                            LogHelper.Error(new Exception($"Not enough storage: available {availableSpaceOnCd.ToMemoryString()}, needed: {allMediaFileSizeOnDevice.ToMemoryString()}"));

                            return false;
                        }

                        var oldPath = storageService.GetExternalDirectoryOld();
                        if (oldPath != null)
                        {
                            oldPath = Path.Combine(oldPath, MediaFolder);
                        }

                        // A null or missing oldPath leaves nothing to move.
                        var files = oldPath != null && Directory.Exists(oldPath) ? Directory.GetFiles(oldPath) : new string[0];

                        if (files.Length != 0)
                        {
                            var newPath = GetFolderPath(Settings.StoreDateOnCd);
                            // CreateDirectory leaves an existing folder alone, so the move target
                            // always exists before the loop starts.
                            Directory.CreateDirectory(newPath);

                            foreach (var filePath in files)
                            {
                                var file = new System.IO.FileInfo(filePath);
                                var fileNewName = Path.Combine(newPath, file.Name);

                                // File.Move throws if a same-named file already exists at the
                                // target; the catch below then alerts and returns false, and files
                                // moved before it stay moved.
                                File.Move(filePath, fileNewName);
                            }

                            // Shown only when at least one file was moved.
                            UserDialogs.Instance.Alert("Your video files needed to be moved to external storage based on your downloads setting. This was a fix and will not need to process again.");
                        }

                        storageService = null;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);

                UserDialogs.Instance.Alert(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Moves every media file from the folder of the opposite setting into the folder of the
        /// current one, so Settings.StoreDateOnCd must already hold the destination choice when
        /// this runs. The storage, permission and space checks run only if the storage service
        /// resolves; the transfer itself runs either way.
        /// </summary>
        public static async Task<bool> TransferData()
        {
            try
            {
                LogHelper.Debug();

                if ((Application.Current as App)?.Container.Resolve(typeof(IStorageService)) is IStorageService storageService)
                {
                    if (Settings.StoreDateOnCd && storageService.GetExternalDirectory() == null)
                    {
                        UserDialogs.Instance.Alert("External storage is not availble");

                        return false;
                    }

                    var permissionSuccess = true;
                    var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                    if (status != PermissionStatus.Granted)
                    {
                        status = await Permissions.RequestAsync<Permissions.StorageWrite>();

                        if (status != PermissionStatus.Granted)
                        {
                            UserDialogs.Instance.Alert("Cannot access external storage");

                            permissionSuccess = false;
                        }
                    }

                    if (!permissionSuccess)
                    {
                        UserDialogs.Instance.Alert("Cannot access external storage");

                        return false;
                    }

                    // Both calls take !setting, the flag that also picks the source folder below:
                    // the available-space figure for that flag is compared against the total of
                    // the source folder's top-level files.
                    var availableSpaceOnCd = storageService.GetAvailableSpace(!Settings.StoreDateOnCd);
                    var allMediaFileSizeOnDevice = AllMediaFileSize(!Settings.StoreDateOnCd);

                    if (availableSpaceOnCd < allMediaFileSizeOnDevice)
                    {
                        var message = $"Not enough storage: available {availableSpaceOnCd.ToMemoryString()}, needed: {allMediaFileSizeOnDevice.ToMemoryString()}";

                        UserDialogs.Instance.Alert(message);
                        LogHelper.Debug(message);

                        return false;
                    }
                }

                var oldPath = GetFolderPath(!Settings.StoreDateOnCd);
                var newPath = GetFolderPath(Settings.StoreDateOnCd);

                // Creating both folders first means GetFiles on a source that never existed
                // returns no files instead of throwing.
                Directory.CreateDirectory(oldPath);
                Directory.CreateDirectory(newPath);

                var files = Directory.GetFiles(oldPath);

                foreach (var filePath in files)
                {
                    var file = new FileInfo(filePath);
                    var fileNewName = Path.Combine(newPath, file.Name);

                    // Copy with overwrite, then delete: a same-named file at the destination is
                    // replaced, and a source file is removed only after its copy succeeds. A
                    // failure mid-loop leaves earlier files moved and the rest in place.
                    File.Copy(filePath, fileNewName, true);

                    file.Delete();
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);

                UserDialogs.Instance.Alert(ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Returns the external media folder when storeDataOnCD is true and the storage service
        /// gives a directory, else LocalApplicationData/YogaMedia. Falling back from an external
        /// request also alerts the user and sets Settings.StoreDateOnCd to false, so later calls
        /// that read the setting use internal storage. The folder is not created here.
        /// </summary>
        public static string GetFolderPath(bool storeDataOnCD)
        {
            string path = null;

            if (storeDataOnCD)
            {
                if ((App.Current as App)?.Container.Resolve(typeof(IStorageService)) is IStorageService storageService)
                {
                    var folder = storageService.GetExternalDirectory();

                    if (folder != null)
                    {
                        path = System.IO.Path.Combine(folder, MediaFolder);
                    }
                }

                if (path == null)
                {
                    UserDialogs.Instance.Alert("External stoarge is not available, data will be saved in the internal storage.");

                    Settings.StoreDateOnCd = false;
                }
            }

            if (path == null)
            {
                path = System.IO.Path.Combine(
                       System.Environment.GetFolderPath(
                           System.Environment.SpecialFolder.LocalApplicationData), MediaFolder);
            }

            return path;
        }

        /// <summary>
        /// Also rewrites file.Name as the URI's last segment without its extension, plus the hash
        /// of the full URI, plus the extension. For example, ".../lesson1.mp4" becomes
        /// "lesson1_&lt;hash&gt;.mp4". If the URI has no '/' or its last segment has no '.', the
        /// existing Name is kept. The media folder is created on every call.
        /// </summary>
        public static string FullPathForFile(this FileModel file)
        {
            var path = GetFolderPath(Settings.StoreDateOnCd);

            Directory.CreateDirectory(path);

            if (!string.IsNullOrEmpty(file.Uri.AbsoluteUri))
            {
                var start = file.Uri.AbsoluteUri.LastIndexOf('/');
                var end = file.Uri.AbsoluteUri.LastIndexOf('.');

                if (start != -1 && end > start)
                {
                    // The length end - start - 1 takes exactly the characters between the last '/'
                    // and the last '.'; the extension is everything after that '.'.
                    var name = file.Uri.AbsoluteUri.Substring(file.Uri.AbsoluteUri.LastIndexOf('/') + 1, end - start - 1);
                    var extension = file.Uri.AbsoluteUri.Substring(end + 1);

                    // A hash that is the same in every run (.NET randomizes string.GetHashCode per
                    // process), so a downloaded file is found again after a restart.
                    file.Name = $"{name}_{file.Uri.AbsoluteUri.Aggregate(17, (hash, c) => unchecked(hash * 31 + c))}.{extension}";
                }
            }

            // When the URI did not match, the Name the caller already set decides the file name.
            return System.IO.Path.Combine(path, file.Name);
        }

        /// <summary>
        /// Failures are only logged, never rethrown, so a caller sees no difference between success
        /// and failure. A file left part-written is deleted, so the next call downloads it again.
        /// </summary>
        public static async Task DownloadAndSaveFile(this FileModel file)
        {
            try
            {
                // A new HttpClient per download; GetStreamAsync throws on a non-success status,
                // which lands in the catch below.
                using (var httpClient = new HttpClient())
                using (var downloadStream = await httpClient.GetStreamAsync(file.Uri))
                {
                    if (downloadStream != null)
                    {
                        if (downloadStream.CanSeek)
                        {
                            // Rewinds only when the stream supports seeking; otherwise it is
                            // copied from its current position.
                            downloadStream.Position = 0;
                        }

                        // FullPathForFile also rewrites file.Name here, so once this line has run,
                        // the name logged in the catch is the hashed one.
                        using (var fileStream = File.OpenWrite(file.FullPathForFile()))
                        {
                            await downloadStream.CopyToAsync(fileStream);
                        }
                    }
                }

                LogHelper.Debug($"Downloaded and saved {file.Uri}");
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, $"uri: {file.Uri}, name: {file.Name}");
                file.DeleteFile();
            }
        }

        /// <summary>
        /// Above 100 MiB (104,857,600 bytes) the size is shown in GB with two decimals, else in
        /// whole MB: 209,715,200 bytes gives "0.20 GB", and 52,428,800 gives "50 MB".
        /// </summary>
        public static string ToMemoryString(this long size)
        {
            if (size > 1024 * 1024 * 100)
            {
                return (size / 1024.0 / 1024.0 / 1024.0).ToString("0.00") + " GB";
            }

            return (size / 1024.0 / 1024.0).ToString("0") + " MB";
        }

        public static string GetPathToLocalFileForPlaying(this string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            var path = new FileModel() { Uri = new Uri(url) }.FullPathForFile();

            if (Device.RuntimePlatform == Device.iOS)
            {
                path = "file://" + path;
            }

            return path;
        }
    }
}
