/*
 * Lays out a review thread of reviews, comments and a reply input row.
 */
using Xamarin.Forms;
using CyleRia.Models.Views;

namespace CyleRia.Helpers.TemplateSelectors
{
    public class ReviewDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ReviewTemplate { get; set; }
        public DataTemplate CommentTemplate { get; set; }
        public DataTemplate WriteReplyTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is ReviewModel review)
            {
                // The reply input has its own template only on tablets. On other idioms a reply
                // entry falls through to the comment check and otherwise to ReviewTemplate, as
                // does any item that is not a ReviewModel.
                if (review.IsReplyEntry && Device.Idiom == TargetIdiom.Tablet)
                {
                    return WriteReplyTemplate;
                }

                if (review.IsComment)
                {
                    return CommentTemplate;
                }
            }

            return ReviewTemplate;
        }
    }
}
