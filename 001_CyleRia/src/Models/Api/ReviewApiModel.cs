/*
 * One review, used by both classes and programs, with an integer rating, the author's display
 * name, the creation time and the comments on it.
 */
using System;
using System.Collections.Generic;

namespace CyleRia.Models.Api
{
    public class ReviewApiModel
    {
        public int ReviewID { get; set; }

        public int ParentID { get; set; }

        public int Rating { get; set; }

        public string DisplayName { get; set; }

        public string ReviewText { get; set; }

        public DateTime CreateDate { get; set; }

        public List<ReviewCommentApiModel> ReviewComments { get; set; }
    }
}
