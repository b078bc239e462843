/*
 * Stores user purchase records, found either by string id or by a name together with a
 * DateTimeOffset.
 */
using System;
using CyleRia.Models.Database;

namespace CyleRia.Contracts.Repositories
{
    public interface IPurchaseRepository
    {
        UserPurchaseDbModel GetPurchaseById(string id);
        void SavePurchase(UserPurchaseDbModel purchase);
        void DeletePurchase(UserPurchaseDbModel purchase);
        UserPurchaseDbModel GetPurchaseByDate(string name, DateTimeOffset date);
    }
}
