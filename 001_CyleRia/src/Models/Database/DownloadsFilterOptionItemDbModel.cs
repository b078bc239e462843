/*
 * Realm object storing one download filter option, keyed by a string Id, with its type, category,
 * name, description and whether it is selected.
 */
using System;
using Realms;

namespace CyleRia.Models.Database
{
    public class DownloadsFilterOptionItemDbModel : RealmObject
    {
        [PrimaryKey]
        public string Id { get; set; }
        public int Type { get; set; }
        public string Category { get; set; }
        public string FilterItemName { get; set; }
        public string Description { get; set; }
        public bool IsSelected { get; set; }
        [Preserve]
        public DownloadsFilterOptionItemDbModel()
        {
        }
    }
}
