/*
 * Realm-persisted category record for a class, keyed by the string UniqueId primary key.
 */
using Realms;


namespace CyleRia.Models.Database
{
	public class ClassCategoryDbModel : RealmObject
	{
        [PrimaryKey]
        public string UniqueId { get; set; }

        public int ClassId { get; set; }

        public string Name { get; set; }

        public bool IsMainCategory { get; set; }
    }
}
