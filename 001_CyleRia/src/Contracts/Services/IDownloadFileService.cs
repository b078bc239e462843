/*
 * Contract that turns a queued file entry into a downloaded FileModel asynchronously.
 */
using System.Threading.Tasks;
using CyleRia.Models.Views;

namespace CyleRia.Contracts.Services
{
    public interface IDownloadFileService
    {
        Task<FileModel> DownloadFileAsync(FileQueueModel fileQueue);
    }
}
