/*
 * User states with the distinct power-of-two values 1, 2 and 4, and no zero member.
 */
namespace CyleRia.Models.Enums
{
    public enum UserStateEnum
    {
        None = 1,
        Member = 2,
        Beginer = 4,
    }
}
