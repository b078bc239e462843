/*
 * String format checks for email addresses and names; both return false for null.
 */
using System.Text.RegularExpressions;

namespace CyleRia.Extensions
{
    public static class ValidationExtension
    {
        public static bool IsValidEmail(this string email)
        {
            if (email == null)
                return false;

            Regex regex = new Regex(@"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");

            return regex.IsMatch(email);
        }

        public static bool IsValidName(this string name)
        {
            if (name == null)
                return false;

            // Only the start is anchored, so any string that begins with a word character matches,
            // for example "Ann!".
            Regex regex = new Regex(@"^\w+( \w+)*");

            return regex.IsMatch(name);
        }
    }
}
