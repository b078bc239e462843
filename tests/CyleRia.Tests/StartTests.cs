/*
 * First-start checks. A new device answers the experience question, and the server then holds
 * exactly one record for its id. A device started offline registers once the network returns, with
 * no alert and no Unauthorized report.
 */
using System;
using System.IO;
using CyleRia.Helpers;
using CyleRia.ViewModels;
using Xamarin.Essentials;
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
            // The device id is read on the main loop and must match a single device row on the
            // server, so a double registration would fail Assert.Single.
            var deviceId = Host.Invoke(() => DeviceInfoHelper.DeviceId);
            lock (Store.Lock)
            {
                Assert.Single(Store.Data.Devices, d => d.DeviceId == deviceId);
            }
        }

        [Fact]
        public void New_device_started_offline_registers_when_the_connection_comes_back_without_an_error()
        {
            // The app's error reports (AppCenter Crashes) are printed to the console.
            var console = Console.Out;
            var reports = new StringWriter();
            // Synchronized keeps writes from background threads from interleaving. The finally
            // block restores the console even when a step fails.
            Console.SetOut(TextWriter.Synchronized(reports));
            try
            {
                // Starting with no network makes the first screen the can't-connect message.
                // Alerts from that phase are cleared, so the final check covers only the
                // reconnect.
                Connectivity.SetState(NetworkAccess.None);
                StartApp();
                Sees("You can't connect with the internet right now");
                Acr.UserDialogs.UserDialogs.ClearEntries();

                Host.Network(NetworkAccess.Internet, ConnectionProfile.WiFi);

                Sees("I have a lot or some experience");
                Tap("I have a lot or some experience");
                Shown<HomePageViewModel>();
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Empty(Dialogs("alert"));
            Assert.DoesNotContain("Unauthorized", reports.ToString());
        }
    }
}
