using System;

namespace CyleRia.Models.Api
{
    /// <summary>
    /// ReviewID is the server id of the review being answered.
    /// </summary>
    public class ReviewCommentApiModel
    {
        public int ReviewID { get; set; }

        public int ParentID { get; set; }

        public string CommentText { get; set; }

        public string DisplayName { get; set; }

        public DateTime CreateDateTime { get; set; }
    }
}
