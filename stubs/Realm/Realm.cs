// Stand-in for Realm (not served here): only the members CyleRia calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Realms
{
    /// <summary>
    /// A view of the store of one configuration path. Every instance of that path shares the store, its data
    /// and its write state.
    /// </summary>
    public class Realm
    {
        private readonly RealmStore _store;

        internal Realm(RealmStore store)
        {
            _store = store;
        }

        public static Realm GetInstance(RealmConfiguration config)
        {
            return RealmStore.Open(config ?? new RealmConfiguration(null)).Instance;
        }

        /// <summary>
        /// The stored objects of type T; the query reads the table when it runs.
        /// </summary>
        public IQueryable<T> All<T>() where T : RealmObject
        {
            return new TableReader<T>(_store).AsQueryable();
        }

        public T Find<T>(long? primaryKey) where T : RealmObject
        {
            return primaryKey == null ? null : (T)_store.Find(typeof(T), primaryKey.Value);
        }

        public T Find<T>(string primaryKey) where T : RealmObject
        {
            return (T)_store.Find(typeof(T), primaryKey);
        }

        /// <summary>
        /// Runs the action in a write transaction and commits it; if the action throws, the store is rolled back.
        /// </summary>
        public void Write(Action action)
        {
            using (var transaction = BeginWrite())
            {
                action();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Waits for the store's write lock; a second write on the same thread before the first ends throws.
        /// </summary>
        public Transaction BeginWrite()
        {
            return _store.BeginWrite();
        }

        /// <summary>
        /// Stores the object. When its type has a primary key and an object with that key is stored already,
        /// update copies the values into the stored one; without update that throws.
        /// </summary>
        public void Add<T>(T obj, bool update = false) where T : RealmObject
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            _store.Add(obj, update);
        }

        public void Remove(RealmObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            _store.Remove(obj);
        }

        public void RemoveAll<T>() where T : RealmObject
        {
            _store.RemoveAll(typeof(T));
        }

        private class TableReader<T> : IEnumerable<T> where T : RealmObject
        {
            private readonly RealmStore _store;

            public TableReader(RealmStore store)
            {
                _store = store;
            }

            public IEnumerator<T> GetEnumerator()
            {
                return _store.Rows(typeof(T)).Cast<T>().GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
