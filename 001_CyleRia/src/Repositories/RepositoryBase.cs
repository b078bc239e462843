/*
 * Gives each repository access to a Realm database through one shared configuration, and opens an
 * instance on every access.
 */
using Realms;

namespace CyleRia.Repositories
{
    public class RepositoryBase
    {
        private readonly RealmConfiguration _config;

        protected Realm DbInstanse => Realm.GetInstance(_config);

        public RepositoryBase()
        {
            // Schema version 1 with ShouldDeleteIfMigrationNeeded off means a changed schema needs
            // a migration; the database file is not deleted.
            _config = new RealmConfiguration(null)
            {
                ShouldDeleteIfMigrationNeeded = false,
                SchemaVersion = 1
            };
        }
    }
}
