using System.Collections.Generic;

namespace CyleRia.Models.Api.Zendesk
{
    /// <summary>
    /// Body of a Zendesk ticket request; the lower-case names are the Zendesk JSON keys.
    /// </summary>
    public class TicketApiModel
    {
        public Ticket ticket { get; set; }

        public class Ticket
        {
            public string subject { get; set; }

            public Comment comment { get; set; }

            public Requester requester { get; set; }

            public List<Custom_Field> custom_fields { get; set; }
        }

        public class Comment
        {
            public string body { get; set; }

            /// <summary>
            /// Upload tokens returned by the attachment call.
            /// </summary>
            public List<string> uploads { get; set; }
        }

        public class Requester
        {
            public string name { get; set; }

            public string email { get; set; }
        }

        public class Custom_Field
        {
            public long id { get; set; }

            public string value { get; set; }
        }
    }
}
