/*
 * Saves, looks up and deletes the user's purchase records in the local Realm database.
 */
using System;
using System.Linq;
using CyleRia.Contracts.Repositories;
using CyleRia.Models.Database;

namespace CyleRia.Repositories
{
    public class PurchaseRepository : RepositoryBase, IPurchaseRepository
    {
        public void DeletePurchase(UserPurchaseDbModel purchase)
        {
            // The purchase is looked up again by primary key, so one that is not stored is
            // ignored.
            var item = DbInstanse.Find<UserPurchaseDbModel>(purchase.Id);
            if (item == null)
            {
                return;
            }

            using (var transaction = DbInstanse.BeginWrite())
            {
                DbInstanse.Remove(item);
                transaction.Commit();
            }
        }

        public UserPurchaseDbModel GetPurchaseByDate(string name, DateTimeOffset date)
        {
            // SingleOrDefault returns null when nothing matches and throws if two purchases share
            // the user and timestamp.
            return DbInstanse.All<UserPurchaseDbModel>().ToList().SingleOrDefault(item => item.TransactionDateUtc == date && item.Username == name);
        }

        public UserPurchaseDbModel GetPurchaseById(string id)
        {
            return DbInstanse
                .All<UserPurchaseDbModel>()
                .SingleOrDefault(item => item.Id == id);
        }

        public void SavePurchase(UserPurchaseDbModel purchase)
        {
            // Add without the update flag only inserts, so a purchase whose Id is already stored
            // makes Realm throw.
            DbInstanse.Write(() =>
            {
                DbInstanse.Add(purchase);
            });
        }
    }
}
