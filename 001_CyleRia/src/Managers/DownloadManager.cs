/*
 * Queues media files for download one at a time and keeps the queue, each file's progress and each
 * class's download state in the download repository. Download appends entries to an observable
 * queue, and its change handler stores each added file, hooks its progress and starts the transfer
 * when an entry lands on an empty queue. StartDownloading runs the transfer for the head, guarded
 * by _isDownloading. On success it removes the head, and the removal handler starts the next one.
 * Connectivity events stop or resume the head. Downloaded classes are read back through filters
 * that are kept in a separate repository.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CyleRia.Contracts.Managers;
using CyleRia.Contracts.Repositories;
using CyleRia.Contracts.Services;
using CyleRia.Extensions;
using CyleRia.Helpers;
using CyleRia.Helpers.Mappers;
using CyleRia.Models.Database;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;

namespace CyleRia.Managers
{
    public class DownloadManager : IDownloadManager
    {
        private readonly IDownloadFileService _downloadFileService;
        private readonly IDownloadRepository _downloadRepository;
        private readonly IDownloadsFilterRepository _downloadsFilterRepository;
        private readonly IConnectivityService _connectivityService;

        /// <summary>
        /// Index 0 is the file being transferred or the next to start. UpdateQueueListFromDb
        /// replaces this whole collection, so the change handler is moved to the new instance each
        /// time.
        /// </summary>
        private ObservableCollection<FileQueueModel> DownloadQueue = new ObservableCollection<FileQueueModel>();

        /// <summary>
        /// Set to true only while DownloadFileAsync is awaited, so at most one transfer runs at a
        /// time.
        /// </summary>
        private bool _isDownloading;
        /// <summary>
        /// Snapshot used by GetDownloadClassState. It is reloaded only when updateData is set or
        /// nothing has been loaded yet.
        /// </summary>
        private List<ClassDbModel> _cachedDbClasses;
        /// <summary>
        /// False until StartDownloadingAfterLaunch has run once. The first run waits longer and
        /// reloads the queue from the database.
        /// </summary>
        private bool _hasStarted;
        /// <summary>
        /// Byte count at the last report that got past the throttle. It is shared by all files and
        /// reset to 0 only after a successful download.
        /// </summary>
        private long _lastReadBytesReported;
        /// <summary>
        /// Progress sink that received the last report. A different sink forces an immediate
        /// report. It is cleared on stop and on any removal from the queue.
        /// </summary>
        private IProgress<double> _lastProgressUiReported;

        public DownloadManager(IDownloadFileService downloadFileService,
                               IDownloadRepository downloadRepository,
                               IDownloadsFilterRepository downloadsFilterRepository,
                               IConnectivityService connectivityService)
        {
            _downloadFileService = downloadFileService;
            _downloadRepository = downloadRepository;
            _downloadsFilterRepository = downloadsFilterRepository;
            _connectivityService = connectivityService;

            // The handler must be attached before any Add, because starting the first transfer
            // happens only inside it.
            DownloadQueue.CollectionChanged += DownloadQueueCollectionChanged;
            _connectivityService.ConnectivityTypeChanged += ConnectivityTypeChanged;
        }

        #region -- IDownloadManager implementation --

        /// <summary>
        /// This is async void, so callers cannot await it or see its exceptions. It returns
        /// silently when there is no URL or the connection is refused.
        /// </summary>
        public async void Download(ClassModel classModel, IProgress<double> progressUi)
        {
            LogHelper.Debug(classModel.DownloadUrl);

            if (string.IsNullOrEmpty(classModel.DownloadUrl))
            {
                return;
            }
            // This may ask the user about cellular data. If the user agrees, that call already
            // resumes the queue before the entries below are added.
            if (!await CheckConnectionType(true))
            {
                return;
            }

            // The supporting media is queued before the main file. On an empty queue it becomes
            // the head and downloads first, and the main file waits at index 1.
            if (!string.IsNullOrEmpty(classModel.SupportingMediaUrl))
            {
                var supportingMediaFileModel = new FileModel
                {
                    Uri = new Uri(classModel.SupportingMediaUrl),
                };

                // A supporting file already on disk is not queued again.
                if (!supportingMediaFileModel.IsFileExist())
                {
                    var supportingFileQueueModel = new FileQueueModel
                    {
                        File = supportingMediaFileModel,
                    };
                    DownloadQueue.Add(supportingFileQueueModel);
                }
            }

            var fileQueueModel = new FileQueueModel
            {
                File = new FileModel
                {
                    Uri = new Uri(classModel.DownloadUrl),
                },
                ProgressUi = progressUi,
                Progress = new Progress<(FileModel, IProgress<double>)>(),
            };

            // The class record is saved as Queued before its file enters the queue. Later state
            // changes from StartDownloading are keyed by the file's absolute URI.
            classModel.DownloadState = DownloadStateEnum.Queued;
            _downloadRepository.SaveClassModel(Mapper.ClassModelToClassDbModel(classModel));

            // If this Add lands at index 0, the change handler starts the transfer right away.
            // Otherwise the entry waits for earlier items to finish.
            DownloadQueue.Add(fileQueueModel);
        }

        /// <summary>
        /// With updateFromDb set, the queue is rebuilt from stored files. This raises no Add
        /// events, so the head is started explicitly here when nothing is running.
        /// </summary>
        public async void StartOrResumeDownloading(bool updateFromDb = false)
        {
            LogHelper.Debug(updateFromDb.ToString());

            // Passing false means no prompt: without WiFi and without cellular permission, this
            // returns silently.
            if (!await CheckConnectionType(false))
            {
                return;
            }
            if (updateFromDb)
            {
                UpdateQueueListFromDb();
            }
            if (DownloadQueue.Count > 0 && !_isDownloading)
            {
                await StartDownloading(DownloadQueue[0]);
            }
        }

        public void StopDownloading()
        {
            LogHelper.Debug();

            // Only the head's token is cancelled. The entry stays in the queue, and
            // StartDownloading leaves it there so a later resume restarts it.
            if (DownloadQueue.Count > 0 && !DownloadQueue[0].CancelationSource.IsCancellationRequested)
            {
                DownloadQueue[0].CancelationSource.Cancel();
            }

            // After clearing this, the next progress event that carries a sink is reported
            // immediately instead of waiting for 500000 more bytes.
            _lastProgressUiReported = null;
        }

        /// <summary>
        /// Removes the class record, then each queued entry for its URLs and the local files.
        /// Removing an entry runs the Remove handler, which deletes its stored file row, cancels
        /// its token and starts the next head.
        /// </summary>
        public void DeleteFile(ClassModel classModel)
        {
            LogHelper.Debug(classModel.Id.ToString());

            _downloadRepository.RemoveClassModel(classModel.Id);

            var fileUrls = new List<string>();

            if (!string.IsNullOrEmpty(classModel.DownloadUrl))
            {
                fileUrls.Add(classModel.DownloadUrl);
            }
            if (!string.IsNullOrEmpty(classModel.SupportingMediaUrl))
            {
                fileUrls.Add(classModel.SupportingMediaUrl);
            }

            foreach (var fileUrl in fileUrls)
            {
                // Queue entries may hold either the escaped or the raw form of a URL, so both are
                // compared. For example, a path containing "a b.mp4" has an AbsoluteUri of
                // "a%20b.mp4".
                var urlEncoded = new Uri(fileUrl).AbsoluteUri;

                var fileInQueue = DownloadQueue.FirstOrDefault(f => f.File.Uri.AbsoluteUri == urlEncoded
                                                                 || f.File.Uri.OriginalString == urlEncoded);
                if (fileInQueue != null)
                {
                    DownloadQueue.Remove(fileInQueue);
                }

                // The local file is deleted even when no queue entry matched, which covers files
                // that had already finished downloading.
                new FileModel
                {
                    Uri = new Uri(fileUrl),
                }.DeleteFile();
            }
        }

        /// <summary>
        /// Binds a progress sink to a queued file matched by escaped or raw URL. An empty or
        /// unknown URL changes nothing.
        /// </summary>
        public void AttachProgressIfDownloading(string url, IProgress<double> progressUI)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            var urlEncoded = new Uri(url).AbsoluteUri;

            var downloadingFile = DownloadQueue.FirstOrDefault(f => f.File?.Uri?.AbsoluteUri == urlEncoded
                                                                 || f.File?.Uri?.OriginalString == urlEncoded);
            if (downloadingFile != null)
            {
                LogHelper.Debug("Attached progress UI to " + url);

                downloadingFile.ProgressUi = progressUI;
                // An entry that is not the head is only waiting. Its sink immediately gets -1, a
                // value outside the 0–1 ratio that FileProgressUpdate sends.
                if (DownloadQueue.IndexOf(downloadingFile) > 0)
                {
                    downloadingFile.ProgressUi.Report(-1);
                }
            }
        }

        /// <summary>
        /// Clears the sink of a matching queued entry without removing the entry or affecting its
        /// transfer.
        /// </summary>
        public void DetachProgressIfDownloading(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            var urlEncoded = new Uri(url).AbsoluteUri;

            var downloadingFile = DownloadQueue.FirstOrDefault(f => f.File?.Uri?.AbsoluteUri == urlEncoded
                                                                 || f.File?.Uri?.OriginalString == urlEncoded);
            if (downloadingFile != null)
            {
                LogHelper.Debug("Detached progress UI to " + url);

                downloadingFile.ProgressUi = null;
            }
        }

        /// <summary>
        /// The Where clauses below stack lazily on the repository result. Duration, style, focus
        /// and file-size checks then run one class at a time during mapping. A null filter skips
        /// every criterion.
        /// </summary>
        public List<ClassModel> GetDownalodedClasses(FilterModel filter)
        {
            IEnumerable<ClassDbModel> classDbModels = _downloadRepository.GetDownloadedClasses();

            if (filter != null)
            {
                // filter by Media Types
                if (!filter.IncludeAudio)
                {
                    classDbModels = classDbModels.Where(i => i.MediaType != (int)MediaTypeEnum.Audio);
                }
                if (!filter.IncludeVideo)
                {
                    classDbModels = classDbModels.Where(i => i.MediaType != (int)MediaTypeEnum.Video);
                }
                if (!filter.IncludeAudioWithSlides)
                {
                    classDbModels = classDbModels.Where(i => i.MediaType != (int)MediaTypeEnum.AudioWithSlides);
                }

                // filter by intensity
                var intensities = filter.FilterCategories?.FirstOrDefault(c => c.Type == FilterType.Intensity)?.FilterOptions.Select(o => o.Title).ToList();
                // A null list fails the lifted comparison, so a missing or empty category applies
                // no restriction.
                if (intensities?.Count > 0)
                {
                    classDbModels = classDbModels.Where(i => intensities.Contains(i.Intensity));
                }

                // filter by teacher
                var teachers = filter.FilterCategories?.FirstOrDefault(c => c.Type == FilterType.Teacher)?.FilterOptions.Select(o => o.Title).ToList();
                if (teachers?.Count > 0)
                {
                    // Compared against the Authour field as stored in the database model.
                    classDbModels = classDbModels.Where(i => teachers.Contains(i.Authour));
                }

                // filter by Level
                var levels = filter.FilterCategories?.FirstOrDefault(c => c.Type == FilterType.Level)?.FilterOptions.Select(o => o.Title).ToList();
                if (levels?.Count > 0)
                {
                    classDbModels = classDbModels.Where(i => levels.Contains(i.Level));
                }
            }

            // *** Mapping
            var classes = new List<ClassModel>();

            // filter by classes & focuses
            var styles = filter?.FilterCategories?.FirstOrDefault(c => c.Type == FilterType.Style)?.FilterOptions.Select(o => o.Title).ToList();
            // Focus titles from all focus groups are flattened into one list, and any one of them
            // can match.
            var focuses = filter?.FilterFocuseGroups?.SelectMany(g => g.FilterOptions.Select(o => o.Title)).ToList();

            foreach (var classDbModel in classDbModels)
            {
                var classModel = Mapper.ClassDbModelToClassModel(classDbModel);

                // Class duration 
                if (filter != null)
                {
                    // -1 marks an unset bound. For example, with MinLength 20 and MaxLength -1, a
                    // 15-minute class is skipped and a 45-minute class is kept. When both are -1,
                    // no length check applies.
                    if (filter.MinLength > -1 && filter.MaxLength > -1)
                    {
                        if (classModel.Duration.TotalMinutes < filter.MinLength)
                        {
                            continue;
                        }
                        if (classModel.Duration.TotalMinutes > filter.MaxLength)
                        {
                            continue;
                        }
                    }
                    else if (filter.MinLength == -1 && filter.MaxLength > -1)
                    {
                        if (classModel.Duration.TotalMinutes > filter.MaxLength)
                        {
                            continue;
                        }
                    }
                    else if (filter.MinLength > -1 && filter.MaxLength == -1)
                    {
                        if (classModel.Duration.TotalMinutes < filter.MinLength)
                        {
                            continue;
                        }
                    }

                    // Styles
                    if (styles?.Count > 0)
                    {
                        // A class passes if at least one of its category names is among the
                        // selected styles.
                        if (classModel.ClassCatetories.All(c => !styles.Contains(c.Name)))
                        {
                            continue;
                        }
                    }


                    // Focuses
                    if (focuses?.Count > 0)
                    {
                        // A class passes on any category name or on its main category.
                        if (classModel.ClassCatetories.All(c => !focuses.Contains(c.Name)) && !focuses.Contains(classModel.MainCategory))
                        {
                            continue;
                        }
                    }
                }

                // File Size
                var fileSize = new FileModel { Uri = new Uri(classModel.DownloadUrl) }.FileSize();
                classModel.Size = fileSize.ToMemoryString();
                // A class marked Downloaded whose file is missing or empty is dropped from the
                // result and deleted from the repository as a side effect of listing.
                if (classModel.DownloadState == DownloadStateEnum.Downloaded && fileSize == 0)
                {
                    LogHelper.Warn($"Downaloded class with id {classModel.Id} not found");
                    _downloadRepository.RemoveClassModel(classModel.Id);
                    continue;
                }

                classes.Add(classModel);
            }

            LogHelper.Debug($"Downloded classes: {classes?.Count}");

            return classes;
        }

        public ClassModel GetDownloadedClass(int id)
        {
            var classDbModel = _downloadRepository.GetClassModel(id);
            // Returns null for an unknown id instead of throwing.
            if (classDbModel == null)
            {
                return null;
            }

            return Mapper.ClassDbModelToClassModel(classDbModel);
        }

        public DownloadStateEnum GetDownloadClassState(ClassModel classModel, bool updateData)
        {
            if (updateData || _cachedDbClasses == null)
            {
                _cachedDbClasses = _downloadRepository.GetDownloadedClasses();
            }
            // A null classModel matches no record and falls through to NotDownloaded.
            var classDbModel = _cachedDbClasses.FirstOrDefault(c => c.Id == classModel?.Id);
            if (classDbModel != null && classDbModel.DownloadState == (int)DownloadStateEnum.Downloaded)
            {
                // A record marked Downloaded is checked against the disk. If its file is gone, the
                // record is deleted and NotDownloaded is returned instead of the stored state.
                if (classModel.DownloadUrl != null)
                {
                    if (!new FileModel { Uri = new Uri(classModel.DownloadUrl) }.IsFileExist())
                    {
                        LogHelper.Warn($"Downaloded class with id {classModel.Id} not found");
                        _downloadRepository.RemoveClassModel(classModel.Id);
                        return DownloadStateEnum.NotDownloaded;
                    }
                }
            }

            return classDbModel == null ? DownloadStateEnum.NotDownloaded : (DownloadStateEnum)classDbModel.DownloadState;
        }


        public long GetTotalSizeOfFiles()
        {
            // Sums the sizes of media files in the storage location chosen by the Settings flag.
            var allSize =  FileExtension.AllMediaFileSize(Settings.StoreDateOnCd);

            LogHelper.Debug($"Total size of files: {allSize}");

            return allSize;
        }

        public void DeleteAllFiles()
        {
            LogHelper.Debug();

            // Entries are removed one by one so the Remove handler runs for each. That handler
            // deletes each stored file row and cancels the token of every removed entry.
            while (DownloadQueue.Any())
            {
                DownloadQueue.RemoveAt(0);
            }

            _downloadRepository.RemoveAll();

            FileExtension.RemoveAllMediaFiles();
        }

        public async void StartDownloadingAfterLaunch()
        {
            // The first call after launch waits 3 seconds and reloads the queue from the database.
            // Later calls wait 1 second and keep the in-memory queue.
            await Task.Delay(_hasStarted ? 1000 : 3000);
            StartOrResumeDownloading(!_hasStarted);
            _hasStarted = true;
        }

        #endregion

        /// <summary>
        /// Returns false when offline. It returns true when WiFi is present or cellular use is
        /// already allowed. Otherwise it returns false silently, or asks the user when askUser is
        /// set.
        /// </summary>
        private async Task<bool> CheckConnectionType(bool askUser)
        {
            if (!_connectivityService.IsConnected)
            {
                return false;
            }
            if (!_connectivityService.ConnectionTypes.Contains(ConnectionType.WiFi) && !Settings.CanUseCellularForDownloading)
            {
                if (!askUser)
                {
                    return false;
                }

                var result = await UserDialogs.Instance.ConfirmAsync("WiFi is not available, use cellular connection?", null, "Yes", "No");
                // The answer is stored in settings, so the user is not asked again once cellular
                // use is allowed. A No is also stored and blocks later silent checks.
                Settings.CanUseCellularForDownloading = result;
                LogHelper.Debug($"CanUseCellularForDownloading = {result}");
                if (!result)
                {
                    return false;
                }

                // Resumes the queue immediately. That nested call passes its own check because the
                // setting is now true.
                StartOrResumeDownloading();
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the queue only from files stored as not yet downloaded, each with a fresh
        /// token. Entries in the current queue that have no stored row are dropped.
        /// </summary>
        private void UpdateQueueListFromDb()
        {
            var fileDbModels = _downloadRepository.GetFiles();
            var queueList = new List<FileQueueModel>();

            LogHelper.Debug($"Found {fileDbModels.Count} not downloaded files in DB");
            foreach (var fileDbModel in fileDbModels)
            {
                var fileQueueModel = new FileQueueModel
                {
                    File = Mapper.FileDbModelToFileModel(fileDbModel),
                    CancelationSource = new CancellationTokenSource(),
                    Progress = new Progress<(FileModel, IProgress<double>)>()
                };
                // Subscribed here because a collection built from a list raises no Add events for
                // the handler to do it.
                fileQueueModel.Progress.ProgressChanged += FileProgressUpdate;
                queueList.Add(fileQueueModel);
            }

            // Detaching from the old collection first keeps its later events from reaching this
            // manager.
            DownloadQueue.CollectionChanged -= DownloadQueueCollectionChanged;
            DownloadQueue = new ObservableCollection<FileQueueModel>(queueList);
            DownloadQueue.CollectionChanged += DownloadQueueCollectionChanged;
        }

        private void ConnectivityTypeChanged(object sender, ConnectivityTypeChangedEventArgs e)
        {
            LogHelper.Debug($"Conneced: {e.IsConnected}, Types: {e.ConnectionTypes.FirstOrDefault()}");
            // While a transfer runs, losing the connection, or being left on cellular without
            // permission, cancels the head. While idle, a usable connection resumes the queue.
            if (_isDownloading)
            {
                if (!e.IsConnected)
                {
                    StopDownloading();
                }
                else if (!Settings.CanUseCellularForDownloading && !e.ConnectionTypes.Contains(ConnectionType.WiFi))
                {
                    StopDownloading();
                }
            }
            else
            {
                if (e.IsConnected && (Settings.CanUseCellularForDownloading || e.ConnectionTypes.Contains(ConnectionType.WiFi)))
                {
                    StartOrResumeDownloading();
                }
            }
        }

        private async void DownloadQueueCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LogHelper.Debug(e.Action.ToString());

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Every added entry gets a stored file row and a progress subscription, so
                    // progress events can be throttled and saved.
                    foreach (var addedItem in e.NewItems)
                    {
                        var fileQueueModel = addedItem as FileQueueModel;
                        if (fileQueueModel != null)
                        {
                            _downloadRepository.AddOrUpdateFile(Mapper.FileModelToFileDbModel(fileQueueModel.File));
                        }
                        if (fileQueueModel.Progress != null)
                        {
                            fileQueueModel.Progress.ProgressChanged += FileProgressUpdate;
                        }
                    }
                    // Add appends at the end, so index 0 means the queue was empty. Only then does
                    // adding start a transfer.
                    if (e.NewStartingIndex == 0 && e.NewItems.Count > 0)
                    {
                        if (e.NewItems[0] is FileQueueModel addedFileQueueModel)
                        {
                            await StartDownloading(addedFileQueueModel);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var removedItem in e.OldItems)
                    {
                        var fileQueueModel = removedItem as FileQueueModel;
                        if (fileQueueModel != null)
                        {
                            _downloadRepository.RemoveFile(Mapper.FileModelToFileDbModel(fileQueueModel.File));
                        }
                        if (fileQueueModel.Progress != null)
                        {
                            fileQueueModel.Progress.ProgressChanged -= FileProgressUpdate;
                        }
                    }
                    // Cancels the removed entry's token. If it was the head being downloaded, this
                    // stops its transfer.
                    if (e.OldItems.Count > 0)
                    {
                        if (e.OldItems[0] is FileQueueModel removedItem &&
                            removedItem.CancelationSource != null && !removedItem.CancelationSource.IsCancellationRequested)
                        {
                            removedItem.CancelationSource.Cancel();
                        }
                    }

                    // startDownloading for the next item
                    _lastProgressUiReported = null;
                    if (DownloadQueue.Count > 0)
                    {
                        // The head was just removed while a transfer may still be finishing. The
                        // short wait lets _isDownloading clear before the next item is tried, and
                        // StartDownloading also refuses to run two at once; a transfer that ends
                        // later starts the next item itself.
                        if (_isDownloading)
                        {
                            // A head removed mid-transfer may still be finishing. If
                            // _isDownloading has not cleared after the wait, no new start is made
                            // here, and StartDownloading hands on to the new head when that
                            // transfer ends.
                            await Task.Delay(500);
                        }
                        if (!_isDownloading && DownloadQueue.Count > 0)
                        {
                            await StartDownloading(DownloadQueue[0]);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Throttles progress to one report per 500000 bytes, or sooner when the sink changes. For
        /// example, with the last report at 1,000,000 bytes, an event at 1,400,000 is skipped and
        /// one at 1,600,000 reports 1,600,000 / 4,000,000 = 0.4. The stored file row is updated on
        /// the same schedule.
        /// </summary>
        private void FileProgressUpdate(object sender, (FileModel, IProgress<double>) tuple)
        {
            if (_lastReadBytesReported + 500000 < tuple.Item1.ReadDataLength || (tuple.Item2 != null && (_lastProgressUiReported == null || _lastProgressUiReported != tuple.Item2)))
            {
                tuple.Item2?.Report((tuple.Item1.ReadDataLength * 1D) / (tuple.Item1.TotalDataLength * 1D));
                _downloadRepository.AddOrUpdateFile(Mapper.FileModelToFileDbModel(tuple.Item1));
                _lastReadBytesReported = tuple.Item1.ReadDataLength;
                _lastProgressUiReported = tuple.Item2;
                LogHelper.Debug($"downloading {tuple.Item1.Name} {tuple.Item1.ReadDataLength}/{tuple.Item1.TotalDataLength} is attached: {tuple.Item2 != null}");
            }
        }

        /// <summary>
        /// A second call while a transfer runs only logs a warning and returns. The entry gets a
        /// new token on each start, replacing any earlier one.
        /// </summary>
        private async Task StartDownloading(FileQueueModel fileQueueModel)
        {
            LogHelper.Debug("Started");
            if (_isDownloading)
            {
                LogHelper.Warn();
                return;
            }

            fileQueueModel.CancelationSource = new CancellationTokenSource();

            _isDownloading = true;
            // The state is updated by the file's absolute URI before the awaited transfer begins.
            _downloadRepository.UpdateDownloadState(fileQueueModel.File.Uri.AbsoluteUri, DownloadStateEnum.Downloading);
            var downloadedFile = await _downloadFileService.DownloadFileAsync(fileQueueModel);
            _isDownloading = false;

            // A cancelled or failed download stays at the head of the queue with its state left as
            // Downloading. StartOrResumeDownloading restarts it later. One removed from the queue
            // meanwhile hands on to the new head.
            if (!downloadedFile.Downloded && !DownloadQueue.Contains(fileQueueModel) && DownloadQueue.Count > 0)
            {
                // The finished entry was removed from the queue during the transfer, so the
                // current head is started in its place.
                await StartDownloading(DownloadQueue[0]);
            }
            else if (downloadedFile.Downloded)
            {
                // On success the sink gets 1 and the entry is removed. The Remove handler deletes
                // the stored file row and starts the next head before this entry's state becomes
                // Downloaded.
                fileQueueModel.ProgressUi?.Report(1);
                DownloadQueue.Remove(fileQueueModel);

                _downloadRepository.UpdateDownloadState(fileQueueModel.File.Uri.AbsoluteUri, DownloadStateEnum.Downloaded);
                // Resetting the count lets the next file's first 500000 bytes be throttled from
                // zero.
                _lastReadBytesReported = 0;
            }

            LogHelper.Debug("Finished");
        }


        public void SaveFilterState(FilterModel filter)
        {
            _downloadsFilterRepository.SaveFilterState(filter);
        }

        /// <summary>
        /// Builds the filter in two passes over one new FilterModel: first the stored parameters,
        /// then the stored options, limited to selected ones when selectedOnly is set.
        /// </summary>
        public FilterModel GetFilters(bool selectedOnly)
        {
            var filter = new FilterModel();

            filter = FilterMapper.DownloadsFilterParametersDbModelToFilterModel(_downloadsFilterRepository.GetFilterParameters(), filter);
            filter = FilterMapper.DownloadsFilterOptionsItemDbModelToFilterModel(_downloadsFilterRepository.GetFilterOptions(selectedOnly), filter);

            return filter;
        }
    }
}
