/*
 * Contract for keeping classes for offline use: queueing a download with progress reporting,
 * starting, resuming and stopping the queue, attaching or detaching progress by URL, querying
 * downloaded classes and their state, and managing stored files and the downloads filter.
 */
using System.Collections.Generic;
using CyleRia.Models.Enums;
using CyleRia.Models.Views;

namespace CyleRia.Contracts.Managers
{
    public interface IDownloadManager
    {
        void Download(ClassModel classModel, System.IProgress<double> progressUi);
        void StartOrResumeDownloading(bool updateFromDb = false);
        void StopDownloading();
        void DeleteFile(ClassModel classModel);
        /// <summary>
        /// Progress is attached by file URL, so DetachProgressIfDownloading needs the same URL that
        /// was passed here.
        /// </summary>
        void AttachProgressIfDownloading(string url, System.IProgress<double> progressUI);
        void DetachProgressIfDownloading(string url);
        List<ClassModel> GetDownalodedClasses(FilterModel filter);
        ClassModel GetDownloadedClass(int id);
        DownloadStateEnum GetDownloadClassState(ClassModel classModel, bool updateData = false);
        long GetTotalSizeOfFiles();
        void DeleteAllFiles();
        void StartDownloadingAfterLaunch();
        void SaveFilterState(FilterModel filter);
        FilterModel GetFilters(bool selectedOnly = false);
    }
}
