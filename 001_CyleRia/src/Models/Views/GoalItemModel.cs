/*
 * Plain data for one goal entry, including its category and whether it is the last item.
 */
namespace CyleRia.Models.Views
{
    public class GoalItemModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int CategoryId { get; set; }
        public string CategoryName { get; set; }
        public bool IsBeginnerItem { get; set; }
        public bool IsLastItem { get; set; } = false;
    }
}
