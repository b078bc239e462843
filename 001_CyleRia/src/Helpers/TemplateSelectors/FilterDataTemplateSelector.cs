/*
 * Picks the layout for a filter row from its FilterItemModel, based on whether the row's options
 * are expanded and on the filter type. Any item that is not a FilterItemModel, and any type
 * without its own case, gets DefaultTemplate.
 */
using Xamarin.Forms;
using CyleRia.Models.Views;
using CyleRia.Models.Enums;


namespace CyleRia.Helpers.TemplateSelectors
{
    public class FilterDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ExtendedTemplate { get; set; }
        public DataTemplate IntensityExtendedTemplate { get; set; }
        public DataTemplate LengthTemplate { get; set; }
        public DataTemplate LengthExtendedTemplate { get; set; }
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate ExtendedMediaTemplate { get; set; }
        public DataTemplate DefaultMediaTemplate { get; set; }
        public DataTemplate DefaultFocuseTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is FilterItemModel model)
            {
                // For expanded rows, Level, Media, Intensity and Length have their own templates;
                // other types such as Focus leave the switch and get DefaultTemplate.
                if (model.ShouldDisplayOptions)
                {
                    switch (model.Type)
                    {
                        case FilterType.Level:
                            return ExtendedTemplate;
                        case FilterType.Media:
                            return ExtendedMediaTemplate;
                        case FilterType.Intensity:
                            return IntensityExtendedTemplate;
                        case FilterType.Length:
                            return LengthExtendedTemplate;
                    }
                }
                else
                {

                    // For collapsed rows, only Media, Length and Focus differ; a collapsed Level
                    // or Intensity row gets DefaultTemplate.
                    switch (model.Type)
                    {
                        case FilterType.Media:
                            return DefaultMediaTemplate;
                        case FilterType.Length:
                            return LengthTemplate;
                        case FilterType.Focus:
                            return DefaultFocuseTemplate;
                    }
                }
            }

            return DefaultTemplate;                
        }
    }
}
