/*
 * Refit client contract for Zendesk: multipart attachment uploads and ticket creation.
 */
using System.Threading.Tasks;
using Refit;
using CyleRia.Models.Api.Zendesk;

namespace CyleRia.Contracts.Services
{
    public interface IZendeskApiService
    {
        /// <summary>
        /// Both upload methods post multipart data to the same route; this one returns the response
        /// model, while the additional upload also sends a token and returns nothing.
        /// </summary>
        [Multipart]
        [Post(ApiRouts.ZenDeskLoadAttachmentsRout)]
        Task<AttachmentResponseApiModel> FirstAttachment(ByteArrayPart info, string filename);

        [Multipart]
        [Post(ApiRouts.ZenDeskLoadAttachmentsRout)]
        Task AdditionalAttachment(ByteArrayPart info, string filename, string token);

        [Post(ApiRouts.ZenDeskSendFeedbackRout)]
        Task CreateTicket(TicketApiModel ticket);       
    }
}
