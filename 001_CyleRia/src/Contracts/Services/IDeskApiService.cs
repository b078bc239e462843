/*
 * Refit client contract for posting support cases, and attachments to a case identified by id.
 */
using System.Threading.Tasks;
using Refit;
using CyleRia.Models.Api;

namespace CyleRia.Contracts.Services
{
    public interface IDeskApiService
    {
        [Post("/api/v2/cases")]
        Task<DeskCaseApiModel> CreateCase([Body]object info);

        /// <summary>
        /// Refit fills {id} in the route from the id argument.
        /// </summary>
        [Post("/api/v2/cases/{id}/message/attachments")]
        Task CreateAttachment([Body]object info, int id);
    }
}
