/*
 * Stages of an item's download, from not downloaded through queued to downloaded.
 */
namespace CyleRia.Models.Enums
{
    public enum DownloadStateEnum
    {
        NotDownloaded,
        Queued,
        Downloading,
        Downloaded
    }
}
