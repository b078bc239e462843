/*
 * Selects the row layout for a program details list that mixes reviews, comments, input rows, the
 * program header and other items. ReviewModel rows are sorted by their flags, a ProgramModel gets
 * the header template, and everything else is laid out by device idiom.
 */
using Xamarin.Forms;
using CyleRia.Models.Views;

namespace CyleRia.Helpers.TemplateSelectors
{
    public class ProgamDetailsDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate WriteReviewTemplate { get; set; }
        public DataTemplate ReviewTemplate { get; set; }
        public DataTemplate CommentTemplate { get; set; }
        public DataTemplate WriteReplyTemplate { get; set; }
        public DataTemplate ClassTemplateTablets { get; set; }
        public DataTemplate ClassTemplatePhones { get; set; }
        public DataTemplate ProgramDetailTemplate { get; set; }


        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is ReviewModel review)
            {
                if (review != null)
                {
                    // Order matters here: a model flagged as both a reply entry and a review entry
                    // gets the reply input. The comment and plain review cases are checked after
                    // these.
                    if (review.IsReplyEntry)
                    {
                        return WriteReplyTemplate;
                    }
                    else if (review.IsReviewEntry)
                    {
                        return WriteReviewTemplate;
                    }
                    else if (review.IsComment)
                    {
                        return CommentTemplate;
                    }
                    else
                    {
                        return ReviewTemplate;
                    }
                }
            }
            else if (item is ProgramModel)
            {
                return ProgramDetailTemplate;
            }
            else
            {
                // Every item that is neither a ReviewModel nor a ProgramModel, including null,
                // arrives here. Only phones get ClassTemplatePhones; tablets and every other idiom
                // get ClassTemplateTablets.
                if (Device.Idiom != TargetIdiom.Phone)
                {
                    return ClassTemplateTablets;
                }
                else
                {
                    return ClassTemplatePhones;
                }
            }

            return null;
        }
    }
}
