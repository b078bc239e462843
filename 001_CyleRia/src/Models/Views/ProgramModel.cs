/*
 * Program view model built on BaseContentModel, with its classes, a guide PDF link, a category id
 * and descriptive text lists.
 */
using System.Collections.Generic;
using CyleRia.Extensions;

namespace CyleRia.Models.Views
{
    public class ProgramModel : BaseContentModel
    {
        ObservableRangeCollection<ClassModel> _yogaClasses;

        public string GuidePdfUrl { get; set; }

        public int CategoryId { get; set; }

        /// <summary>
        /// Replacing the class collection raises change notification through SetProperty.
        /// </summary>
        public new ObservableRangeCollection<ClassModel> YogaClasses { get { return _yogaClasses; } set { SetProperty(ref _yogaClasses, value); } }

        /// <summary>
        /// A program is always reported as enabled.
        /// </summary>
        public new bool IsEnabled => true;

        public bool IsDailyChallenge { get; set; }

        public List<string> WhatYouWillExperience { get; set; }

        public List<string> WhoIsThisFor { get; set; }

        public List<string> WhatIsIncluded { get; set; }
    }
}
