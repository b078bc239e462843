/*
 * Turns off the swipe gesture of the app's MenuPage root while this audio player page is shown and
 * turns it back on when it is hidden. The back button and the hardware back press share one exit
 * path: on Android, while casting, the user picks whether to stop casting, then the player is
 * disposed and the page pops.
 */
using Acr.UserDialogs;
using Prism;
using Prism.Ioc;
using System;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;

using CyleRia.Controls;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;
using Plugin.SecureStorage;

namespace CyleRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioPlayerPage : CustomContentPage
    {
        MenuPage _masterPage;

        public AudioPlayerPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Stays null when the root is not a MenuPage, and then neither handler changes
            // anything.
            _masterPage = Application.Current.MainPage as MenuPage;

            if (_masterPage != null)
            {
                _masterPage.IsGestureEnabled = false;
            }

        }

        protected override void OnDisappearing()
        {


            if (_masterPage != null)
            {
                _masterPage.IsGestureEnabled = true;
            }

        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the press, because the handler pops the page itself.
            Handle_Tapped(this, new EventArgs());

            return true;
        }

        public async void Handle_Tapped(object sender, EventArgs e)
        {
            // Disabled at once so further taps during the dialog or pop start no second exit.
            backButton.IsEnabled = false;

            if (Device.RuntimePlatform == Device.Android && audioPlayer.IsCasting)
            {
                // ConfirmAsync returns true for "Stop Playback".
                bool result = await UserDialogs.Instance.ConfirmAsync("You are casting your video, would you like to stop the playback or allow it to continue?", null, "Stop Playback", "Keep Playing");

                if (result)
                {
                    audioPlayer?.StopCastingCommand.Execute(null);
                }
            }

            if (audioPlayer != null)
            {
                // Runs whether or not casting was stopped.
                audioPlayer?.DisposeCommand?.Execute(null);
            }

            await Navigation?.PopAsync();
        }
    }
}
