/*
 * Pairs a ParentId with an IsFavorite flag as one API message.
 */
namespace CyleRia.Models.Api
{
    public class FavoriteApiModel
    {
        public int ParentId { get; set; }

        public bool IsFavorite { get; set; }
    }
}
