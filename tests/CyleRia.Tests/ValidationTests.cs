/*
 * Tests the app's email, name and password rules and two entry behaviors by feeding sample inputs
 * and checking the result. Password checks call a non-public validator through reflection and read
 * the alerts it raised. Entry tests attach a behavior, set the text and read back what remains.
 */
using System.Linq;
using System.Reflection;
using Acr.UserDialogs;
using CyleRia.Extensions;
using CyleRia.Validators;
using Xamarin.Forms;
using Xunit;

namespace CyleRia.Tests
{
    public class ValidationTests
    {
        /// <summary>
        /// Reflection is used because the method is non-public; if it is renamed, this field is
        /// null and every password test fails with an exception.
        /// </summary>
        private static readonly MethodInfo ValidatePassword =
            typeof(PasswordValidator).GetMethod("ValidatePassword", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// Runs the app's password check; returns the alert it shows, or null when it accepts.
        /// </summary>
        private static string PasswordRefusal(string password, string confirmation)
        {
            // Clears earlier entries so that only alerts from this call are counted.
            UserDialogs.ClearEntries();
            var valid = (bool)ValidatePassword.Invoke(null, new object[] { password, confirmation });
            var alerts = UserDialogs.Entries.Where(e => e.Kind == "alert").Select(e => e.Message).ToList();
            // A refusal must raise exactly one alert, so each password reports only its first
            // failing rule.
            Assert.Equal(valid ? 0 : 1, alerts.Count);
            return alerts.FirstOrDefault();
        }

        [Theory]
        [InlineData("user@mail.example.com", true)]
        [InlineData("first.last-name@host.org", true)]
        [InlineData("user@[10.0.0.1]", true)]
        [InlineData("user.example.com", false)]
        [InlineData("user@host", false)]
        [InlineData("user@host.toolongtld", false)]
        [InlineData(null, false)]
        public void Email_rule_accepts_dotted_domains_only(string email, bool valid)
        {
            // An extension method can be called on a null string, so the null case expects false
            // rather than an exception.
            Assert.Equal(valid, email.IsValidEmail());
        }

        [Theory]
        [InlineData("Anna", true)]
        [InlineData("Anna Lee", true)]
        [InlineData("J. R.", true)]
        [InlineData(" Anna", false)]
        [InlineData("-Anna", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void Name_rule_needs_a_word_character_first(string name, bool valid)
        {
            Assert.Equal(valid, name.IsValidName());
        }

        [Theory]
        [InlineData(null)]
        [InlineData("       ")]
        [InlineData("Abcd12")]
        public void Password_shorter_than_seven_is_refused(string password)
        {
            // Null and whitespace-only passwords get the same length message as the six-character
            // one.
            Assert.Equal("Password can not be less then 7 characters", PasswordRefusal(password, password));
        }

        [Theory]
        [InlineData("abcdefg")]
        [InlineData("1234567")]
        [InlineData("!!!!!!!")]
        [InlineData("aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa")]
        public void Password_of_one_character_class_is_refused_before_its_length(string password)
        {
            // The last case is longer than fifty characters yet gets the class message, so the
            // class check runs before the upper length check.
            Assert.StartsWith("Password must contain at least two of next conditions", PasswordRefusal(password, password));
        }

        [Theory]
        [InlineData("Abcdefg")]
        [InlineData("abcdef1")]
        [InlineData("1234!!!")]
        [InlineData("abc defg")]
        [InlineData("Abababababababababababababababababababababababab12")]
        public void Password_of_two_character_classes_and_seven_to_fifty_characters_is_accepted(string password)
        {
            Assert.Null(PasswordRefusal(password, password));
        }

        [Fact]
        public void Password_longer_than_fifty_is_refused()
        {
            // One character more than the accepted fifty-character case above.
            var password = "Abababababababababababababababababababababababab123";

            Assert.Equal("Password can not be longer then 50 characters", PasswordRefusal(password, password));
        }

        [Theory]
        [InlineData("Abcdefg1", "Abcdefg2")]
        [InlineData("Abcdefg1", "abcdefg1")]
        [InlineData("Abcdefg1", null)]
        public void Password_confirmation_must_match_exactly(string password, string confirmation)
        {
            // The match is case-sensitive, and a null confirmation is refused.
            Assert.Equal("Passwords don't match", PasswordRefusal(password, confirmation));
        }

        [Fact]
        public void Too_long_profile_entry_text_is_put_back()
        {
            var entry = new Entry { Text = "abc" };
            entry.Behaviors.Add(new SymbolsCountValidationBehavior { MaxLength = 5 });

            // Text of exactly the limit is kept, so "abcdefgh" then ends as "abcde".
            entry.Text = "abcde";
            entry.Text = "abcdefgh";

            Assert.Equal("abcde", entry.Text);
        }

        [Theory]
        [InlineData("120", "120")]
        [InlineData("12a", "12")]
        [InlineData("05", "")]
        public void Length_entry_keeps_digits_without_a_leading_zero(string typed, string expected)
        {
            var entry = new Entry();
            entry.Behaviors.Add(new NumericValidationBehavior());

            entry.Text = typed;

            Assert.Equal(expected, entry.Text);
        }
    }
}
