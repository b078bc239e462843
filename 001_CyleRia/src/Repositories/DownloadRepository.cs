/*
 * Keeps downloaded files and class records in the local Realm database. Every write runs inside a
 * Realm Write transaction, and Add with update set to true inserts a new record or overwrites the
 * one with the same primary key. Files are matched by their Url. A class is found by its id or by
 * its DownloadUrl. A class's categories are stored as their own records with a ClassId, so the
 * read methods fill ClassCatetories with a second query.
 */
using System.Collections.Generic;
using System.Linq;
using CyleRia.Contracts.Repositories;
using CyleRia.Helpers;
using CyleRia.Models.Database;
using CyleRia.Models.Enums;

namespace CyleRia.Repositories
{
    public class DownloadRepository : RepositoryBase, IDownloadRepository
    {
        public void AddOrUpdateFile(FileDbModel file)
        {
            // Upserts the file inside one transaction, so calling it again for the same key
            // replaces the stored record instead of adding a second one.
            DbInstanse.Write(() =>
                {
                    DbInstanse.Add(file, true);
                });
        }

        public void RemoveFile(FileDbModel file)
        {
            LogHelper.Debug("Started");
            // Looks the record up by Url rather than removing the passed object, so a copy that
            // isn't managed by Realm still finds its stored match; only the first match is
            // removed, and an unknown Url does nothing.
            var realmObj = DbInstanse.All<FileDbModel>()
                 .Where(f => f.Url == file.Url)
                 .FirstOrDefault();
            if (realmObj != null)
            {
                DbInstanse.Write(() =>
                {
                    DbInstanse.Remove(realmObj);
                });
            }

            LogHelper.Debug("Finished");
        }

        public List<FileDbModel> GetFiles()
        {
            LogHelper.Debug();
            // ToList copies the query results into a plain list before they are returned.
            return DbInstanse.All<FileDbModel>().ToList();
        }

        public FileDbModel GetFile(string url)
        {
            LogHelper.Debug();
            // Returns null when no file has this Url.
            return DbInstanse.All<FileDbModel>()
                 .Where(f => f.Url == url)
                 .FirstOrDefault();
        }

        public void SaveClassModel(ClassDbModel classModel)
        {
            LogHelper.Debug("Started");
            DbInstanse.Write(() =>
                {
                    // All categories and the class are saved in one transaction, so they are
                    // committed together.
                    foreach (var classCategory in classModel.ClassCatetories)
                    {
                        // Builds a composite id from the class id and the category name, e.g.
                        // ClassId 7 and Name "Core" give "7_Core".
                        classCategory.UniqueId = $"{classCategory.ClassId}_{classCategory.Name}";
                        DbInstanse.Add(classCategory, true);
                    }
                    DbInstanse.Add(classModel, true);
                });

            LogHelper.Debug("Finished");
        }

        public void UpdateDownloadState(string url, DownloadStateEnum state)
        {
            LogHelper.Debug("Started");
            // Takes the first class whose DownloadUrl matches; when none matches, nothing is
            // written.
            var classModel = DbInstanse.All<ClassDbModel>()
                 .Where(c => c.DownloadUrl == url).ToList().FirstOrDefault();
            if (classModel != null)
            {
                DbInstanse.Write(() =>
                {
                    // The enum is stored as its int value.
                    classModel.DownloadState = (int)state;
                    DbInstanse.Add(classModel, true);
                });
            }

            LogHelper.Debug("Finished");
        }

        public void RemoveClassModel(int id)
        {
            LogHelper.Debug("Started");
            // Find looks the class up by primary key and returns null when no class has this id,
            // which makes removal a no-op.
            var classModel = DbInstanse.Find<ClassDbModel>(id);
            if (classModel != null)
            {
                DbInstanse.Write(() =>
                    {
                        DbInstanse.Remove(classModel);
                    });
            }

            LogHelper.Debug("Finished");
        }

        public List<ClassDbModel> GetDownloadedClasses()
        {
            LogHelper.Debug("Started");
            var allClasses = DbInstanse.All<ClassDbModel>().ToList();

            foreach (var classModel in allClasses)
            {
                // Runs one category query per class and attaches the results, so the cost grows
                // with the number of stored classes.
                classModel.ClassCatetories = DbInstanse.All<ClassCategoryDbModel>().Where(c => c.ClassId == classModel.Id).ToList();
            }

            LogHelper.Debug("Finished");

            return allClasses;
        }

        public ClassDbModel GetClassModel(int id)
        {
            LogHelper.Debug("Started");
            var classModel = DbInstanse.Find<ClassDbModel>(id);
            if (classModel != null)
            {
                // Fills the categories only when the class exists; a missing id returns null.
                classModel.ClassCatetories = DbInstanse.All<ClassCategoryDbModel>().Where(c => c.ClassId == classModel.Id).ToList();
            }

            LogHelper.Debug("Finished");
            return classModel;
        }

        public void RemoveAll()
        {
            LogHelper.Debug("Started");
            // Both tables are cleared in a single transaction.
            DbInstanse.Write(() =>
                {
                    DbInstanse.RemoveAll<FileDbModel>();
                    DbInstanse.RemoveAll<ClassDbModel>();
                });

            LogHelper.Debug("Finished");
        }
    }
}
