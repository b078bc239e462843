using System;
using Realms;

namespace CyleRia.Models.Database
{
    /// <summary>
    /// A store purchase kept until its token has been posted, keyed by the store's transaction id.
    /// </summary>
    public class UserPurchaseDbModel : RealmObject
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Username { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public DateTimeOffset TransactionDateUtc { get; set; }
        [Preserve]
        public UserPurchaseDbModel()
        {
        }
    }
}
