/*
 * Holds the shared fields of a content item shown in views: ids, name, image links, author, star
 * rating, description, share link, reviews and media filter category, on Prism's BindableBase.
 */
using Prism.Mvvm;
using System.Collections.Generic;

namespace CyleRia.Models.Views
{
    public class BaseContentModel : BindableBase
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string Name { get; set; }
        public string ImageUrlThumb { get; set; }
        public string ImageUrl { get; set; }
        public string Authour { get; set; }
        public double RatedStars { get; set; }
        public string Description { get; set; }
        public string ShareUrl { get; set; }
        public List<ReviewModel> Reviews { get; set; }
        public MediaFilterModel MediaFilterCategory { get; set; }
    }
}
