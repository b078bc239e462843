/*
 * Describes one program category with its name, description and image.
 */
namespace CyleRia.Models.Api
{
    public class ProgramCategoryApiModel
    {
        public int Id { get; set; }

        public string CategoryName { get; set; }

        public string Description { get; set; }

        public string ImageUrl { get; set; }
    }
}
