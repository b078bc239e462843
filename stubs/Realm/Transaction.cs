// Stand-in for Realm (not served here): the write transaction returned by BeginWrite.
using System;

namespace Realms
{
    /// <summary>
    /// Holds the store's write lock until Commit or Dispose. Dispose without Commit rolls the store back.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly RealmStore _store;
        private bool _finished;

        internal Transaction(RealmStore store)
        {
            _store = store;
        }

        public void Commit()
        {
            if (_finished)
            {
                throw new InvalidOperationException("The transaction has already been committed or disposed.");
            }

            _finished = true;
            _store.Commit();
        }

        public void Dispose()
        {
            if (_finished)
            {
                return;
            }

            _finished = true;
            _store.Rollback();
        }
    }
}
