namespace CyleRia.Models.Api.Zendesk
{
    /// <summary>
    /// Answer to a Zendesk upload; upload.token groups further files and is attached to the ticket.
    /// </summary>
    public class AttachmentResponseApiModel
    {
        public Upload upload { get; set; }

        public class Upload
        {
            public string token { get; set; }
        }
    }
}
