/*
 * Checks a new password and its confirmation in a fixed order: minimum length, character variety,
 * maximum length, then a match with the confirmation. The first failed check shows an alert and
 * returns false.
 */
using Acr.UserDialogs;
using System.Linq;
using CyleRia.Helpers;

namespace CyleRia.Validators
{
    public class PasswordValidator
    {
        internal static bool ValidatePassword(string password, string passwordConfirmation)
        {
            // Null or whitespace-only input fails here with the length message.
            if (string.IsNullOrWhiteSpace(password) ||
                password.Length < ConstantHelper.MinPasswordLength)
            {
                UserDialogs.Instance.Alert($"Password can not be less then {ConstantHelper.MinPasswordLength} characters");
                return false;
            }

            // Counts character classes. Upper and lower case are always checked, while numbers and
            // symbols are checked only while fewer than two classes have been found.
            var validatedCount = 0;

            if (password.Any(char.IsUpper))
            {
                validatedCount++;
            }

            if (password.Any(char.IsLower))
            {
                validatedCount++;
            }

            // For example, "abc12345" has lower case and numbers, so it reaches 2 and passes.
            if (validatedCount < 2 && password.Any(char.IsNumber))
            {
                validatedCount++;
            }

            // Any character that is not a letter, digit or control character counts as a symbol,
            // and that includes spaces.
            if (validatedCount < 2 && password.Any(s => !char.IsLetterOrDigit(s) && !char.IsControl(s)))
            {
                validatedCount++;
            }

            if (validatedCount < 2)
            {
                UserDialogs.Instance.Alert(
                    "Password must contain at least two of next conditions:\n\n" +
                    "- Lower Case Letter\n" +
                    "- Upper Case Letter\n" +
                    "- Number\n" +
                    "- Symbol");

                return false;
            }

            // The maximum length is checked only after the variety check, so a password that is
            // too long and too plain gets the variety message.
            if (password.Length > ConstantHelper.MaxPasswordLength)
            {
                UserDialogs.Instance.Alert(
                    $"Password can not be longer then {ConstantHelper.MaxPasswordLength} characters");

                return false;
            }

            if (password != passwordConfirmation)
            {
                UserDialogs.Instance.Alert("Passwords don't match");

                return false;
            }

            return true;
        }
    }
}
