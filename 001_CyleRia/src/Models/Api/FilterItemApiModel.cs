/*
 * One selectable filter option, made of a string id and the name to show.
 */
namespace CyleRia.Models.Api
{
    public class FilterItemApiModel
    {
        public string ID { get; set; }

        public string FilterItemName { get; set; }
    }
}
