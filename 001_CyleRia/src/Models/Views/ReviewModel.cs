/*
 * A review or comment with a rating and nested replies, exposing bindable flags for the show-all
 * and reply controls.
 */
using System;
using System.Collections.Generic;
using Prism.Mvvm;

namespace CyleRia.Models.Views
{
    public class ReviewModel : BindableBase, ICloneable
    {
        /// <summary>
        /// Replies are available by default until set otherwise.
        /// </summary>
        bool _isReplayAvailable = true;

        int _rating;

        bool? _isVisibleShowAllButton;

        public int Rating { get { return _rating; } set { SetProperty(ref _rating, value); } }

        /// <summary>
        /// An explicitly set value wins; when unset, the button shows only if there are more than
        /// two comments. For example, three comments give true and two give false.
        /// </summary>
        public bool? IsVisibleShowAllButton { get { return _isVisibleShowAllButton ?? (Comments != null && Comments.Count > 2); } set { SetProperty(ref _isVisibleShowAllButton, value); } }

        public bool IsReplyAvailable { get { return _isReplayAvailable; } set { SetProperty(ref _isReplayAvailable, value); } }

        public int Id { get; set; }

        public int FatherId { get; set; }

        public string Author { get; set; }

        public string Message { get; set; }

        public DateTime Date { get; set; }

        public bool IsComment { get; set; }

        public bool IsLastComment { get; set; }

        public List<ReviewModel> Comments { get; set; }

        public bool IsReplyEntry { get; set; }

        public bool IsReviewEntry { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the same Comments list as the
        /// original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
