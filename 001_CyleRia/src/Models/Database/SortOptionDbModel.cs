/*
 * Stores one sort option in Realm, keyed by SortType, with separate flags for whether it is active
 * for all classes and for favorites.
 */
using Realms;

namespace CyleRia.Models.Database
{
    public class SortOptionDbModel : RealmObject
    {
        [PrimaryKey]
        public string SortType { get; set; }
        public string SortName { get; set; }
        public bool IsActiveForAllClasses { get; set; }
        public bool IsActiveForFavorites { get; set; }
        [Preserve]
        public SortOptionDbModel()
        {
        }
    }
}
