using CyleRia.ViewModels;
using Xunit;

namespace CyleRia.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void New_device_answers_the_experience_question_and_reaches_home()
        {
            StartApp();
            Sees("I have a lot or some experience");

            Tap("I have a lot or some experience");

            Shown<HomePageViewModel>();
            Assert.Contains(Store.Data.Devices, d => d.DeviceType != null);
        }
    }
}
