/*
 * Plays a video and closes itself when the bound view model's MediaState becomes Finished,
 * disposing the player and popping the page. While it is shown, the gesture on the app's MenuPage
 * is turned off, and it is turned back on when the page disappears. The back tap and the hardware
 * back button take the same path: on Android while casting, the user chooses whether to stop the
 * cast before the page closes.
 */
using System;
using Acr.UserDialogs;
using CyleRia.Controls;
using CyleRia.ViewModels;
using Xamarin.Forms;
using CyleRia.Controls.VideoPlayer;
using CyleRia.Controls.VideoControl;
using System.ComponentModel;

namespace CyleRia.Views
{
    public partial class VideoPage : CustomContentPage
    {
        VideoPageViewModel _viewModel;
        MenuPage _masterPage;
       
        public bool IsClosing { get; private set; }

        public VideoPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unhooking the old view model first means a rebinding never leaves two handlers running
        /// Finalize.
        /// </summary>
        void HandleBindingContextChanged(object sender, EventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModelPropertyChanged;
            }

            if (BindingContext != null)
            {
                _viewModel = BindingContext as VideoPageViewModel;
                _viewModel.PropertyChanged += ViewModelPropertyChanged;
            }
        }

        void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MediaState" && _viewModel.MediaState == MediaStateEnum.Finished)
            {
                Finalize();
            }
        }

        protected override void OnAppearing()
        {
           base.OnAppearing(); 

            // If MainPage is not a MenuPage the cast yields null and the gesture setting is left
            // untouched.
            _masterPage = App.Current.MainPage as MenuPage;
            if (_masterPage != null)
            {
                _masterPage.IsGestureEnabled = false;
            }
        }

        protected override void OnDisappearing()
        {
            // Unsubscribing here keeps a later Finished state from popping navigation after this
            // page has left view.
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModelPropertyChanged;
            } 
            
            if (_masterPage != null)
            {
                _masterPage.IsGestureEnabled = true;
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// Runs on the main thread so it can be called from the property-change handler whatever
        /// thread raised it; goBack false disposes the player without popping.
        /// </summary>
        void Finalize(bool goBack = true)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsClosing = true;
                
                videoPlayer?.DisposeCommand.Execute(null);

                if (goBack)
                {
                    Navigation.PopAsync();
                }
            });
        }

        async void BackButtonTapped(object sender, EventArgs e)
        {
            // Stays disabled so repeated taps cannot open several dialogs or pop twice while the
            // confirm is awaited.
            backButton.IsEnabled = false;

            if (Device.RuntimePlatform == Device.Android && videoPlayer.IsCasting)
            {
                var stopCasting = await UserDialogs.Instance.ConfirmAsync("You are casting your video, would you like to stop the playback or allow it to continue?",
                    null, "Stop Playback", "Keep Playing");

                if (stopCasting)
                {
                    videoPlayer?.StopCastingCommand.Execute(null);
                }
            } 

            Finalize();
        }

        protected override bool OnBackButtonPressed()
        {
            BackButtonTapped(this, EventArgs.Empty);
            // Returning true suppresses the default back navigation, since Finalize pops the page
            // itself.
            return true;
        }
    }
}
