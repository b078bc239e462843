using CyleRia.Extensions;
using Xunit;

namespace CyleRia.Tests
{
    public class ValidationTests
    {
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
            Assert.Equal(valid, email.IsValidEmail());
        }
    }
}
