/*
 * Declares an API model with no members, so it carries no data.
 */
namespace CyleRia.Models.Api
{
    public class DeskCaseApiModel
    {
    }
}
