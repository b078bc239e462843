/*
 * Contract returning past in-app purchases asynchronously as a list of Plugin.InAppBilling
 * purchase objects.
 */
using Plugin.InAppBilling.Abstractions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyleRia.Contracts.Services
{
    public interface IPurchaseHistoryService
    {
        Task<List<InAppBillingPurchase>> GetPurchasesHistoryAsync();
    }
}
