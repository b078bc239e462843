/*
 * User account fields exchanged with the API: username, display and real names, email and
 * password.
 */
namespace CyleRia.Models.Api
{
    public class UserApiModel
    {
        public string Username { get; set; }

        public string DisplayName { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Password { get; set; }
    }
}
