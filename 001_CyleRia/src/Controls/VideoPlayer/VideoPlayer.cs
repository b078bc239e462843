using System;
using System.Windows.Input;
using Xamarin.Forms;
using CyleRia.Controls.VideoPlayer;

namespace CyleRia.Controls.VideoControl
{
    /// <summary>
    /// Full-screen video view drawn by the platform renderer. The page binds the source and the
    /// back-button commands; the renderer replaces the playback commands with ones that drive the
    /// native player, sets IsBuffering, IsCasting and IsMuted, and reports progress through the
    /// On* methods, which the bound view model sees as MediaState (OneWayToSource). Until a
    /// renderer replaces them, the playback commands only update the state, so the page can
    /// close the player without one.
    /// </summary>
    public class VideoPlayer : View
    {
        public static readonly BindableProperty VideoSourceProperty = BindableProperty.Create
        (
            propertyName: nameof(VideoSource),
            returnType: typeof(string),
            declaringType: typeof(VideoPlayer),
            defaultBindingMode: BindingMode.OneWay
        );

        /// <summary>
        /// Stream URL or local file path.
        /// </summary>
        public string VideoSource
        {
            get => (string)GetValue(VideoSourceProperty);
            set => SetValue(VideoSourceProperty, value);
        }

        public static readonly BindableProperty CaptionProperty = BindableProperty.Create
        (
            propertyName: nameof(Caption),
            returnType: typeof(string),
            declaringType: typeof(VideoPlayer),
            defaultBindingMode: BindingMode.OneWay
        );

        /// <summary>
        /// Title shown on a cast device.
        /// </summary>
        public string Caption
        {
            get => (string)GetValue(CaptionProperty);
            set => SetValue(CaptionProperty, value);
        }

        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create
        (
            propertyName: nameof(AutoPlay),
            returnType: typeof(bool),
            declaringType: typeof(VideoPlayer),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay
        );

        /// <summary>
        /// Starts playback as soon as the media is loaded.
        /// </summary>
        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public static readonly BindableProperty AreControlsDisplayedProperty = BindableProperty.Create
        (
            propertyName: nameof(AreControlsDisplayed),
            returnType: typeof(bool),
            declaringType: typeof(VideoPlayer),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay
        );

        public bool AreControlsDisplayed
        {
            get => (bool)GetValue(AreControlsDisplayedProperty);
            set => SetValue(AreControlsDisplayedProperty, value);
        }

        public static readonly BindableProperty DisplayBackCommandProperty = BindableProperty.Create
        (
            propertyName: nameof(DisplayBackCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(VideoPlayer),
            defaultBindingMode: BindingMode.OneWay
        );

        /// <summary>
        /// Run when the playback controls appear, so the page shows its back button with them.
        /// </summary>
        public ICommand DisplayBackCommand
        {
            get => (ICommand)GetValue(DisplayBackCommandProperty);
            set => SetValue(DisplayBackCommandProperty, value);
        }

        public static readonly BindableProperty HideBackCommandProperty = BindableProperty.Create
        (
            propertyName: nameof(HideBackCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(VideoPlayer),
            defaultBindingMode: BindingMode.OneWay
        );

        /// <summary>
        /// Run when the playback controls hide.
        /// </summary>
        public ICommand HideBackCommand
        {
            get => (ICommand)GetValue(HideBackCommandProperty);
            set => SetValue(HideBackCommandProperty, value);
        }

        /// <summary>
        /// OneWayToSource, so the control pushes its state out to the bound view model rather than
        /// reading it.
        /// </summary>
        public static readonly BindableProperty MediaStateProperty = BindableProperty.Create
        (
            propertyName: nameof(MediaState),
            returnType: typeof(MediaStateEnum),
            declaringType: typeof(VideoPlayer),
            defaultValue: MediaStateEnum.Unknown,
            defaultBindingMode: BindingMode.OneWayToSource
        );

        public MediaStateEnum MediaState
        {
            get => (MediaStateEnum)GetValue(MediaStateProperty);
            set => SetValue(MediaStateProperty, value);
        }

        public static readonly BindableProperty IsInternetProperty = BindableProperty.Create
        (
            propertyName: nameof(IsInternet),
            returnType: typeof(bool),
            declaringType: typeof(VideoPlayer),
            defaultValue: true,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) => ((VideoPlayer)bindable).UpdateNoInternetAlert()
        );

        /// <summary>
        /// Whether the video can be loaded: online, or played from a local file.
        /// </summary>
        public bool IsInternet
        {
            get => (bool)GetValue(IsInternetProperty);
            set => SetValue(IsInternetProperty, value);
        }

        private static readonly BindablePropertyKey IsNoInternetAlertVisiblePropertyKey = BindableProperty.CreateReadOnly
        (
            propertyName: nameof(IsNoInternetAlertVisible),
            returnType: typeof(bool),
            declaringType: typeof(VideoPlayer),
            defaultValue: false
        );

        public static readonly BindableProperty IsNoInternetAlertVisibleProperty = IsNoInternetAlertVisiblePropertyKey.BindableProperty;

        /// <summary>
        /// True while IsInternet is false; the page shows its connection alert from it.
        /// </summary>
        public bool IsNoInternetAlertVisible
        {
            get => (bool)GetValue(IsNoInternetAlertVisibleProperty);
            private set => SetValue(IsNoInternetAlertVisiblePropertyKey, value);
        }

        public static readonly BindableProperty IsBufferingProperty = BindableProperty.Create
        (
            propertyName: nameof(IsBuffering),
            returnType: typeof(bool),
            declaringType: typeof(VideoPlayer),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay
        );

        /// <summary>
        /// Set by the renderer while the player waits for data; the page shows a spinner from it.
        /// </summary>
        public bool IsBuffering
        {
            get => (bool)GetValue(IsBufferingProperty);
            set => SetValue(IsBufferingProperty, value);
        }

        public static readonly BindableProperty IsCastingProperty = BindableProperty.Create
        (
            propertyName: nameof(IsCasting),
            returnType: typeof(bool),
            declaringType: typeof(VideoPlayer),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay
        );

        /// <summary>
        /// Set by the renderer while the video plays on a cast device.
        /// </summary>
        public bool IsCasting
        {
            get => (bool)GetValue(IsCastingProperty);
            set => SetValue(IsCastingProperty, value);
        }

        public static readonly BindableProperty IsMutedProperty = BindableProperty.Create
        (
            propertyName: nameof(IsMuted),
            returnType: typeof(bool),
            declaringType: typeof(VideoPlayer),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay
        );

        /// <summary>
        /// Read by the renderer when the media is loaded: the local player then starts silent.
        /// </summary>
        public bool IsMuted
        {
            get => (bool)GetValue(IsMutedProperty);
            set => SetValue(IsMutedProperty, value);
        }

        public static readonly BindableProperty PlayCommandProperty = BindableProperty.Create
        (
            propertyName: nameof(PlayCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(VideoPlayer),
            defaultValueCreator: bindable => new Command(() => ((VideoPlayer)bindable).MediaState = MediaStateEnum.Playing)
        );

        public ICommand PlayCommand
        {
            get => (ICommand)GetValue(PlayCommandProperty);
            set => SetValue(PlayCommandProperty, value);
        }

        public static readonly BindableProperty PauseCommandProperty = BindableProperty.Create
        (
            propertyName: nameof(PauseCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(VideoPlayer),
            defaultValueCreator: bindable => new Command(() => ((VideoPlayer)bindable).MediaState = MediaStateEnum.Paused)
        );

        public ICommand PauseCommand
        {
            get => (ICommand)GetValue(PauseCommandProperty);
            set => SetValue(PauseCommandProperty, value);
        }

        public static readonly BindableProperty StopCommandProperty = BindableProperty.Create
        (
            propertyName: nameof(StopCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(VideoPlayer),
            defaultValueCreator: bindable => new Command(() => ((VideoPlayer)bindable).MediaState = MediaStateEnum.Stopped)
        );

        public ICommand StopCommand
        {
            get => (ICommand)GetValue(StopCommandProperty);
            set => SetValue(StopCommandProperty, value);
        }

        public static readonly BindableProperty SeekCommandProperty = BindableProperty.Create
        (
            propertyName: nameof(SeekCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(VideoPlayer),
            defaultValueCreator: bindable => new Command<TimeSpan>(position => { })
        );

        /// <summary>
        /// Takes the position as a TimeSpan; does nothing without a renderer.
        /// </summary>
        public ICommand SeekCommand
        {
            get => (ICommand)GetValue(SeekCommandProperty);
            set => SetValue(SeekCommandProperty, value);
        }

        public static readonly BindableProperty MuteCommandProperty = BindableProperty.Create
        (
            propertyName: nameof(MuteCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(VideoPlayer),
            defaultValueCreator: bindable => new Command<bool>(muted => ((VideoPlayer)bindable).IsMuted = muted)
        );

        /// <summary>
        /// Takes true to mute, false to unmute.
        /// </summary>
        public ICommand MuteCommand
        {
            get => (ICommand)GetValue(MuteCommandProperty);
            set => SetValue(MuteCommandProperty, value);
        }

        public static readonly BindableProperty DisposeCommandProperty = BindableProperty.Create
        (
            propertyName: nameof(DisposeCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(VideoPlayer),
            defaultValueCreator: bindable => new Command(() => { })
        );

        /// <summary>
        /// Releases the native player when the page closes; nothing to release without a renderer.
        /// </summary>
        public ICommand DisposeCommand
        {
            get => (ICommand)GetValue(DisposeCommandProperty);
            set => SetValue(DisposeCommandProperty, value);
        }

        public static readonly BindableProperty StopCastingCommandProperty = BindableProperty.Create
        (
            propertyName: nameof(StopCastingCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(VideoPlayer),
            defaultValueCreator: bindable => new Command(() => ((VideoPlayer)bindable).IsCasting = false)
        );

        public ICommand StopCastingCommand
        {
            get => (ICommand)GetValue(StopCastingCommandProperty);
            set => SetValue(StopCastingCommandProperty, value);
        }

        /// <summary>
        /// Called by the renderer once the media is ready to play.
        /// </summary>
        public void OnMediaLoaded()
        {
            MediaState = MediaStateEnum.Loaded;
        }

        /// <summary>
        /// Called by the renderer when playback reaches the end; the page closes on Finished.
        /// </summary>
        public void OnMediaCompleted()
        {
            MediaState = MediaStateEnum.Finished;
        }

        /// <summary>
        /// Called by the renderer when the player fails; the renderer has logged the error.
        /// </summary>
        public void OnMediaErrorOccurred(string message, Exception exception = null)
        {
            MediaState = MediaStateEnum.Error;
        }

        /// <summary>
        /// Keeps the video clear of the playback controls: the renderer passes their height while
        /// they are shown and 0 once they hide.
        /// </summary>
        public void SetBottomMargin(int margin)
        {
            Margin = new Thickness(Margin.Left, Margin.Top, Margin.Right, margin);
        }

        private void UpdateNoInternetAlert()
        {
            IsNoInternetAlertVisible = !IsInternet;
        }
    }
}
