/*
 * Persistence contract for downloaded files and their class records: files are looked up by URL
 * and classes by int id, download state is set per URL, and RemoveAll takes no arguments.
 */
using System.Collections.Generic;
using CyleRia.Models.Database;
using CyleRia.Models.Enums;

namespace CyleRia.Contracts.Repositories
{
    public interface IDownloadRepository
    {
        void AddOrUpdateFile(FileDbModel file);
        void RemoveFile(FileDbModel file);
        List<FileDbModel> GetFiles();
        FileDbModel GetFile(string url);
        void SaveClassModel(ClassDbModel classModel);
        void UpdateDownloadState(string url, DownloadStateEnum state);
        void RemoveClassModel(int id);
        ClassDbModel GetClassModel(int id);
        List<ClassDbModel> GetDownloadedClasses();
        void RemoveAll();
    }
}
