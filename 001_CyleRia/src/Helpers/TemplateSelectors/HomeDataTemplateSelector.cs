/*
 * Chooses the layout for a home list row from a pair of content models.
 */
using System;
using Xamarin.Forms;
using CyleRia.Models.Views;

namespace CyleRia.Helpers.TemplateSelectors
{
    public class HomeDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ItemsTemplate { get; set; }
        public DataTemplate ItemAndLastTemplate { get; set; }
        public DataTemplate LastAndEmptyTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item must be a Tuple of two BaseContentModel values, or the access below throws.
            // A null second element selects LastAndEmptyTemplate, a second element with Id -1
            // selects ItemAndLastTemplate, and any other pair uses ItemsTemplate.
            var tuple = item as Tuple<BaseContentModel, BaseContentModel>;
            if (tuple.Item2 == null)
            {
                return LastAndEmptyTemplate;
            }

            if (tuple.Item2?.Id == -1)
            {
                return ItemAndLastTemplate;
            }

            return ItemsTemplate;                
        }
    }
}
