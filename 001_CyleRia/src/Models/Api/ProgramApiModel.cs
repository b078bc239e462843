/*
 * Describes one program: its text, general and phone images, rating and daily-challenge flag, and
 * three lists of strings. It also holds its reviews and its classes, which use the same paged
 * collection model as class listings. Any list can be null when the response leaves it out.
 */
using System.Collections.Generic;

namespace CyleRia.Models.Api
{
    public class ProgramApiModel
    {
        public int Id { get; set; }

        public int CategoryID { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string GuideURL { get; set; }

        public string ImageUrl { get; set; }

        public string PhoneImageUrl { get; set; }

        public double Rating { get; set; }

        public bool IsDailyChallenge { get; set; }

        public IEnumerable<string> WhatYouWillExperience { get; set; }

        public IEnumerable<string> WhoIsThisFor { get; set; }

        public IEnumerable<string> WhatIsIncluded { get; set; }

        public List<ReviewApiModel> Reviews { get; set; }

        public ClassesCollectionApiModel ClassList { get; set; }
    }
}
