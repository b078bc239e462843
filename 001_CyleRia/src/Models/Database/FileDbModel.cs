using Realms;

namespace CyleRia.Models.Database
{
    /// <summary>
    /// A download in the queue, keyed by its absolute URL.
    /// </summary>
    public class FileDbModel : RealmObject
    {
        [PrimaryKey]
        public string Url { get; set; }
        public string Name { get; set; }
        public long TotalDataLength { get; set; }
        public long ReadDataLength { get; set; }
        public bool Downloded { get; set; }
        [Preserve]
        public FileDbModel()
        {
        }
    }
}
