/*
 * Renders the shared VideoPlayer control on Android. It uses a black LinearLayout that holds an
 * ExoPlayer PlayerView for local playback and a PlayerControlView for Chromecast, and it moves
 * playback between a SimpleExoPlayer and a CastPlayer as cast sessions appear and disappear. When
 * the element first attaches, OnElementChanged forces fullscreen and landscape, and
 * UpdateOrCreateMediaElement builds the views and the element's commands.
 * InitializeAndPreparePlayer then creates both players and hands off to SetCurrentPlayer and
 * SetUpPlayer. _currentPlayer points at whichever player is active, while _source,
 * _currentPlayTime and _isInBackground carry the media and position across player switches, app
 * pause/resume and reconnects. Teardown runs through the element's DisposeCommand, which Dispose
 * also triggers if it has not already run.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Android.Views;
using Android.Widget;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Audio;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.UI;
using Com.Google.Android.Exoplayer2.Ext.Cast;
using AndroidX.MediaRouter.App;
using Android.Gms.Cast.Framework;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CyleRia.Controls.VideoControl;
using CyleRia.Controls.VideoPlayer;
using CyleRia.Contracts.Services;
using CyleRia.Helpers;
using CyleRia.Droid;
using CyleRia.Droid.Media;
using CyleRia.Droid.Renderers;
using Android.Gms.Cast;
using Prism.Ioc;
using App = CyleRia.App;

[assembly: ExportRenderer(typeof(VideoPlayer), typeof(VideoPlayerRenderer))]
namespace CyleRia.Droid.Renderers
{
    public class VideoPlayerRenderer : ViewRenderer<VideoPlayer, LinearLayout>, IPlayerEventListener,
        PlayerControlView.IVisibilityListener, Android.Views.View.IOnSystemUiVisibilityChangeListener, ISessionAvailabilityListener
    {
        /// <summary>
        /// Seconds OnSystemUiVisibilityChange waits before re-hiding the system bars; it stays 0
        /// until a non-zero visibility event sets it to 3.
        /// </summary>
        private int _navBarVisibilityDelay;
        private Android.Views.View _decor;
        /// <summary>
        /// System UI flags captured on first attach, so that DisposeCommand can restore them after
        /// fullscreen mode is lifted.
        /// </summary>
        private StatusBarVisibility _prevSystemUiVisibilityState;
        private LinearLayout _linearLayout;

        private readonly IConnectivityService _connectivityService;

        private PlayerView _localPlayerView;

        private bool _disposed;
        /// <summary>
        /// Set by Dispose when teardown happens without DisposeCommand having run; DisposeCommand
        /// then also stops an active cast session.
        /// </summary>
        private bool _forcedTermination;

        //The position of the player after the app goes to the background.
        internal long _currentPlayTime;
        /// <summary>
        /// Last connectivity value seen; ConnectivityService_ConnectivityChanged reloads only on a
        /// change to connected, and since it starts false, the first connected event counts as a
        /// change.
        /// </summary>
        private bool _prevConnectinState;

        #region Exo player controls fields

        private SimpleExoPlayer _exoPlayer;
        private readonly IMediaSourceBuilder _mediaSourceBuilder;

        #endregion

        #region Casting controls fields

        private CastContext _castContext;
        private PlayerControlView _castControlView;
        private TextView castLabel;

        /// <summary>
        /// Created in InitializeAndPreparePlayer before _currentPlayer is first assigned; released
        /// in DisposeCommand only when no cast session is available.
        /// </summary>
        private CastPlayer _castPlayer;

        /// <summary>
        /// Either _exoPlayer or _castPlayer; assigned only in SetCurrentPlayer, and null until
        /// InitializeAndPreparePlayer reaches that call.
        /// </summary>
        private IPlayer _currentPlayer;
        /// <summary>
        /// The ExoPlayer media source for the current VideoSource; SetCurrentPlayer prepares it
        /// when switching back to local playback, so it is rebuilt on every source change,
        /// including while casting.
        /// </summary>
        private IMediaSource _source;

        private readonly IMediaServer _mediaServer;
        /// <summary>
        /// Route passed to CreateWebServer when a non-http source must be served to the cast
        /// device.
        /// </summary>
        private const string BaseRoute = "/media";

        /// <summary>
        /// Set by the app pause and resume handlers; SetCurrentPlayer reads it to keep local
        /// playback paused while the app is in the background.
        /// </summary>
        private bool _isInBackground = false;
        
        #endregion

        #region Player Control API


        /// <summary>
        /// Gets the current media position. 
        /// </summary>
        public long CurrentPosition => AsyncUtil.RunOnMainThreadSync(() => _currentPlayer.CurrentPosition);

        /// <summary>
        /// Gets the duration of the current media.
        /// </summary>
        public long Duration => AsyncUtil.RunOnMainThreadSync(() => _currentPlayer.Duration);

        /// <summary>
        /// Gets a value indicating whether the current media is playing.
        /// </summary>
        public bool IsPlaying => AsyncUtil.RunOnMainThreadSync(() => _currentPlayer.IsPlaying);

        #endregion

        #region Constructors

        public VideoPlayerRenderer(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        /// <summary>
        /// Subscribes to the activity's pause and resume events and resolves the services from the
        /// Prism container; DisposeCommand removes both subscriptions.
        /// </summary>
        public VideoPlayerRenderer(Context context)
            : base(context)
        {
            MainActivity.MainActivityInstance.OnAppPause += MainActivityInstance_OnAppPause;
            MainActivity.MainActivityInstance.OnAppResume += MainActivityInstance_OnAppResume;

            var container = (Application.Current as App)?.Container;
            _connectivityService = container.Resolve<IConnectivityService>();
            _mediaSourceBuilder = container.Resolve<IMediaSourceBuilder>();
            _mediaServer = container.Resolve<IMediaServer>();

            // The cast context is taken from SplashActivity rather than created here, so it is
            // shared with the rest of the app.
            _castContext = SplashActivity.CastContext;
        }
        #endregion

        protected override async void OnElementChanged(ElementChangedEventArgs<VideoPlayer> e)
        {
            base.OnElementChanged(e);

            // Setup runs only when an element attaches to a renderer that had none; a later
            // element swap does not rebuild the player.
            if (Element != null && e.OldElement == null)
            {
                var activity = (Android.App.Activity)Context;

                // Only phones are locked to landscape; DisposeCommand puts phones back into
                // portrait.
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
                }

                _decor = MainActivity.MainActivityInstance.Window.DecorView;
                // Captured before GoToFullScreen changes it, so the restore in DisposeCommand
                // returns the original flags.
                _prevSystemUiVisibilityState = _decor.SystemUiVisibility;
                GoToFullScreen();
                // Registered after entering fullscreen; OnSystemUiVisibilityChange re-applies
                // fullscreen whenever the system bars come back.
                _decor.SetOnSystemUiVisibilityChangeListener(this);
                MainActivity.MainActivityInstance.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                MainActivity.MainActivityInstance.Window.AddFlags(WindowManagerFlags.Fullscreen);

                await UpdateOrCreateMediaElement();
            }
        }

        protected override async void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is VideoPlayer)                                                 
            {
                // A new VideoSource reloads media on whichever player is active; UpdatePlayerUrl
                // returns early if the players are not yet initialised.
                if(e.PropertyName == VideoPlayer.VideoSourceProperty.PropertyName)
                {
                    await UpdatePlayerUrl();
                }
                // Controller visibility is pushed to the local view only while ExoPlayer is
                // active; while casting, the cast control view stays shown instead.
                if(e.PropertyName == VideoPlayer.AreControlsDisplayedProperty.PropertyName
                    && _localPlayerView != null 
                    && _currentPlayer == _exoPlayer)
                {
                    UpdateControlsVidibility();
                }
            }
            base.OnElementPropertyChanged(sender, e);
        }

        async Task UpdateOrCreateMediaElement()
        {
            // Control is null only before SetNativeControl runs, so the views, commands and
            // players are built once per renderer.
            if (Control == null)
            {
                LogHelper.Debug("VideoPlayer: creating control");

                // Matched by an unsubscribe in DisposeCommand.
                _connectivityService.ConnectivityChanged += ConnectivityService_ConnectivityChanged;

                _linearLayout = new LinearLayout(Context){};
                _linearLayout.SetBackgroundColor(Android.Graphics.Color.Black);
                _linearLayout.LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent,
                                                                               LayoutParams.MatchParent);
                // Tapping the background toggles the local controller; SetCurrentPlayer detaches
                // this handler while casting.
                _linearLayout.Click += _linearLayout_Click;

                //Create the ExoPlayer player view.
                _localPlayerView = new PlayerView(Context);
                _localPlayerView.SetControllerVisibilityListener(this);
                // Applies the element's initial AreControlsDisplayed value before the view is
                // added.
                UpdateControlsVidibility();
                // Both player views fill the layout; SetCurrentPlayer keeps exactly one of them
                // visible at a time.
                _linearLayout.AddView(_localPlayerView, new ViewGroup.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
                
                //Create cast player view.
                _castControlView = new PlayerControlView(Context);
                // With a timeout of 0 the cast controls do not auto-hide, so they stay on screen
                // while casting.
                _castControlView.ShowTimeoutMs = 0;
                // Starts hidden; SetCurrentPlayer shows it when the cast player becomes active.
                _castControlView.Visibility = ViewStates.Invisible;
                castLabel = _castControlView.FindViewById<TextView>(Resource.Id.castLabel);
                castLabel.Visibility = ViewStates.Visible;
                _linearLayout.AddView(_castControlView, new ViewGroup.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));

                SetNativeControl(_linearLayout);
                //Set the command handlers

                Element.PlayCommand = new Command(async () =>
                    {
                        LogHelper.Debug("VideoPlayer: Play");
                        // PlayWhenReady is written on the main thread; MediaState is updated only
                        // after that call completes.
                        await MainThread.InvokeOnMainThreadAsync(() => _currentPlayer.PlayWhenReady = true);
                        Element.MediaState = MediaStateEnum.Playing;
                    });

                Element.PauseCommand = new Command(async () =>
                    {
                        LogHelper.Debug("VideoPlayer: Pause");
                        // Pause acts only while playing, and the command's canExecute uses the
                        // same check, so a paused player leaves MediaState unchanged.
                        if (IsPlaying)
                        {
                            await MainThread.InvokeOnMainThreadAsync(() => _currentPlayer.PlayWhenReady = false);
                            Element.MediaState = MediaStateEnum.Paused;
                        }
                    }, () => IsPlaying);

                Element.SeekCommand = new Command<TimeSpan>(timeSpan =>
                    {
                        LogHelper.Debug("VideoPlayer: Seek");
                        var prevMediaState = Element.MediaState;
                        Element.MediaState = MediaStateEnum.Seeking;
                        Element.MediaState = prevMediaState;
                    }, timeSpan => timeSpan.TotalMilliseconds < Duration);

                Element.StopCommand = new Command(async () =>
                    {
                        LogHelper.Debug("VideoPlayer: Stop");
                        await MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            _currentPlayer.Stop();
                        });
                        Element.MediaState = MediaStateEnum.Stopped;
                    });

                Element.MuteCommand = new Command<bool>(muted =>
                {
                    LogHelper.Debug("VideoPlayer: Mute");
                    }, muted => false);

                Element.DisposeCommand = new Command(async () =>
                {
                    // Only a teardown forced by Dispose stops an active cast session; an explicit
                    // DisposeCommand leaves casting running on the receiver.
                    if(_forcedTermination && _currentPlayer == _castPlayer && _castPlayer != null && _castPlayer.IsCastSessionAvailable)
                    {
                        Element?.StopCastingCommand.Execute(null);
                    }

                    // Unhooks the activity and connectivity events so a disposed renderer no
                    // longer reacts to pause, resume or network changes.
                    MainActivity.MainActivityInstance.OnAppPause -= MainActivityInstance_OnAppPause;
                    MainActivity.MainActivityInstance.OnAppResume -= MainActivityInstance_OnAppResume;
                    if (_connectivityService != null)
                    {
                        _connectivityService.ConnectivityChanged -= ConnectivityService_ConnectivityChanged;
                    }

                    _linearLayout?.RemoveView(_localPlayerView);
                    _linearLayout?.RemoveView(_castControlView);

                    if (_exoPlayer != null)
                    {
                        // ExoPlayer is stopped, detached from its surface, unsubscribed and
                        // released on the main thread, and the field is cleared so later callbacks
                        // such as HandleEndOfMedia return early.
                        await MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            _exoPlayer.Stop();
                            _exoPlayer.SetVideoSurface(null);
                            _exoPlayer.RemoveListener(this);
                            _exoPlayer.Release();
                            _exoPlayer = null;
                        });
                    }

                    if (_localPlayerView != null)
                    {
                        _localPlayerView.HideController();
                        _localPlayerView.Dispose();
                        _localPlayerView = null;
                    }

                    if (_castControlView != null)
                    {
                        _castControlView.Hide();
                        _castControlView.Dispose();
                        _castControlView = null;
                    }

                    // Listeners are always detached from the cast player, even when it is kept
                    // alive for an ongoing session.
                    if (_castPlayer != null)
                    {
                        _castPlayer.RemoveListener(this);
                        _castPlayer.SetSessionAvailabilityListener(null);
                    }

                    // When a cast session is still available, the cast player and the media server
                    // are left running so the receiver keeps playing after the screen closes.
                    if (_castPlayer != null && !_castPlayer.IsCastSessionAvailable)
                    {
                        if (_mediaServer != null && _mediaServer.Active)
                        {
                            _mediaServer.Stop();
                        }

                        _castPlayer.Release();
                        _castPlayer.Dispose();
                        _castPlayer = null;
                    }
                    _mediaSourceBuilder?.Dispose();
                    
                    var activity = (Android.App.Activity)Context;
                    // Restores the window to its pre-player state: flags cleared, bar visibility
                    // reset to the captured value, and phones returned to portrait.
                    MainActivity.MainActivityInstance.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                    MainActivity.MainActivityInstance.Window.ClearFlags(WindowManagerFlags.Fullscreen);
                    var decor = MainActivity.MainActivityInstance.Window.DecorView;
                    decor.SetOnSystemUiVisibilityChangeListener(null);
                    decor.SystemUiVisibility = _prevSystemUiVisibilityState;
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
                    }
                    // Marks teardown as done; Dispose then skips DisposeCommand, and
                    // GoToFullScreen and SetBottomMargin become no-ops.
                    _disposed = true;
                });
                
                Element.StopCastingCommand = new Command(() =>
                {
                    // Reads the session from SplashActivity's shared context; when there is no
                    // session, only the element flag and the media server are updated.
                    var castSession = SplashActivity.CastContext.SessionManager.CurrentCastSession;
                    if (castSession != null)
                    {
                        castSession.RemoteMediaClient.Stop();
                        castSession.Dispose();
                    }

                    Element.IsCasting = false;
                    var container = (Application.Current as App)?.Container;
                    // The media server is resolved again from the container here; if there is no
                    // container, this step is skipped.
                    IMediaServer mediaServer = container != null ? container.Resolve<IMediaServer>() : null;
                    if (mediaServer != null && mediaServer.Active)
                    {
                        mediaServer.Stop();
                    }
                });

                // Runs only on first creation, after the commands exist, because SetUpPlayer may
                // execute PlayCommand.
                await InitializeAndPreparePlayer();
            }
        }

        private void UpdateControlsVidibility()
        {
            // Reads AreControlsDisplayed from the element and shows or hides the local controller
            // to match.
            if (Element.AreControlsDisplayed)
            {
                _localPlayerView.ShowController();
            }
            else
            {
                _localPlayerView.HideController();
            }
        }

        async Task UpdatePlayerUrl()
        {
            // An empty source or an uninitialised player makes this a no-op, which covers property
            // changes that arrive before InitializeAndPreparePlayer has finished.
            if (string.IsNullOrWhiteSpace(Element?.VideoSource) || _currentPlayer == null)
            {
                return;
            }

            Element?.DisplayBackCommand?.Execute(null);
            
            try
            {
                var sourceUri = Android.Net.Uri.Parse(Element.VideoSource);

                // _castPlayer is created in InitializeAndPreparePlayer before _currentPlayer is
                // first set, so the guard above means it exists here.
                if (_castPlayer.IsCastSessionAvailable)
                {
                    var isSameSource = MediaSourceBuilder.AreCastUrlsEqual(Context, sourceUri, _castContext, _mediaServer);
                    // When the receiver already holds this source, nothing is reloaded; only the
                    // buffering flag is synced, and SetUpPlayer is skipped.
                    if (isSameSource)
                    {
                        if (_castPlayer.PlaybackState == Player.StateBuffering)
                        {
                            Element.IsBuffering = true;
                        }
                        else
                        {
                            Element.IsBuffering = false;
                        }
                        return;
                    }

                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        // Stop(true) resets the cast player before a new item is loaded.
                        _currentPlayer.Stop(true);
                    });
                    // Rebuilt even while casting, so that a later switch back to ExoPlayer
                    // prepares the current source.
                    _source = _mediaSourceBuilder.BuildMediaSource(sourceUri);
                    
                    // http and https sources are handed to the cast device as they are; any other
                    // URI is served through the local media server and cast from its URI.
                    if(Android.Webkit.URLUtil.IsHttpsUrl(sourceUri.ToString()) || Android.Webkit.URLUtil.IsHttpUrl(sourceUri.ToString()))
                    {
                        var mediaItem = _mediaSourceBuilder.BuildMediaQueueItem(sourceUri, Element.Caption);
                        _castPlayer.LoadItem(mediaItem, C.TimeUnset);
                    }
                    else
                    {
                        // The web server is created and started on first need, then reused for
                        // later items.
                        if (!_mediaServer.Active)
                        {
                            _mediaServer.CreateWebServer(BaseRoute);
                            _mediaServer.Run();
                        }
                        var uri = _mediaServer.GetMediaUri(sourceUri, Context);
                        var mediaItem = _mediaSourceBuilder.BuildMediaQueueItem(uri, Element.Caption);
                        _castPlayer.LoadItem(mediaItem, C.TimeUnset);
                    }
                }
                else
                {
                    _source = _mediaSourceBuilder.BuildMediaSource(sourceUri);
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        _exoPlayer.Prepare(_source);
                    });
                }
                // Applies mute, the saved seek position, autoplay and the loaded notification to
                // the freshly loaded media.
                await SetUpPlayer();
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so the element receives no error callback
                // from this path.
                LogHelper.Error(e);
            }
        }

        public async Task InitializeAndPreparePlayer()
        {
            // Usage and ContentType are set on the built attributes before they are passed to
            // SetAudioAttributes.
            var audioAttributes = new AudioAttributes.Builder().Build();
            audioAttributes.Usage = C.UsageMedia;
            audioAttributes.ContentType = C.ContentTypeMusic;

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                _exoPlayer = new SimpleExoPlayer.Builder(Android.App.Application.Context).Build();
                // Passing true lets ExoPlayer handle audio focus with these attributes.
                _exoPlayer.SetAudioAttributes(audioAttributes, true);
                // The renderer listens to both players, so the IPlayerEventListener callbacks can
                // come from either one.
                _exoPlayer.AddListener(this);
            });
            _localPlayerView.Player = _exoPlayer;
            //Sets up the Chromecast buttons.
            var localPlayerMediaRouteButton = _linearLayout.FindViewById<MediaRouteButton>(Resource.Id.media_route_button);
            CastButtonFactory.SetUpMediaRouteButton(Context, localPlayerMediaRouteButton);

            _castPlayer = new CastPlayer(_castContext);
            _castPlayer.AddListener(this);
            // Registers for cast session changes, which drive OnCastSessionAvailable and
            // OnCastSessionUnavailable.
            _castPlayer.SetSessionAvailabilityListener(this);
            _castControlView.Player = _castPlayer;
            var castControlMediaRouteButton = _castControlView.FindViewById<MediaRouteButton>(Resource.Id.media_route_button);
            CastButtonFactory.SetUpMediaRouteButton(Context, castControlMediaRouteButton);

            try
            {
                var sourceUri = Android.Net.Uri.Parse(Element.VideoSource);
                // _source must be built before SetCurrentPlayer, because its ExoPlayer branch
                // prepares it.
                _source = _mediaSourceBuilder.BuildMediaSource(sourceUri);

                // An already running cast session, for example one kept alive by an earlier
                // screen, makes the cast player the first active player.
                if (_castPlayer.IsCastSessionAvailable)
                {
                    await SetCurrentPlayer(_castPlayer);
                }
                else
                {
                    await SetCurrentPlayer(_exoPlayer);
                }
                await SetUpPlayer();
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "Creating Media Player");
            }
        }

        public async Task SetUpPlayer()
        {
            LogHelper.Debug("VideoPlayer: Prepared");
            
            //Start muted
            if (Element.IsMuted)
            {
                // Muting applies only to ExoPlayer; a cast player starts at its own volume.
                if (_currentPlayer == _exoPlayer)
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>  _exoPlayer.Volume = 0f);
                }
            }

            //Seek to last seek point
            if (_currentPlayTime > 1000)
            {
                // A saved position above one second is restored; for example 45000 seeks to 0:45,
                // while 800 is ignored and playback starts from the player's default position.
                await MainThread.InvokeOnMainThreadAsync(() => _currentPlayer.SeekTo(_currentPlayTime));
            }

            // AutoPlay goes through PlayCommand, so MediaState is updated as it would be for a
            // user play.
            if (Element.AutoPlay)
            {
                Element.PlayCommand.Execute(null);
            }

            Element?.OnMediaLoaded();
        }

        void HandleEndOfMedia()
        {
            // Returns once DisposeCommand has released ExoPlayer, which it also does while
            // casting.
            if (_exoPlayer == null)
            {
                return;
            }

            // For example, a duration of 60000 and a position of 57000 leave 3000, which is within
            // the 5000 ms margin, so completion is reported; at 30000 the difference is 30000 and
            // the event is ignored.
            if (Duration - CurrentPosition > 5000) //exo player is in endofmedia state whenever source changes
            {
                return;
            }
            
            LogHelper.Debug("VideoPlayer: Completed");
            Element?.OnMediaCompleted();
        }
        #region Full screen handlers

        private void GoToFullScreen()
        {
            // Does nothing after teardown, so delayed calls from OnSystemUiVisibilityChange cannot
            // re-hide the bars once the window has been restored.
            if (!_disposed)
            {
                // Hides the status and navigation bars in sticky immersive mode, and lays content
                // out behind them so the video keeps its size when the bars reappear.
                var uiOptions = (int)SystemUiFlags.HideNavigation
                                | (int)SystemUiFlags.ImmersiveSticky
                                |(int)SystemUiFlags.Fullscreen
                                | (int)SystemUiFlags.LayoutFullscreen
                                | (int)SystemUiFlags.LayoutHideNavigation
                                | (int)SystemUiFlags.LayoutStable;
                _decor.SystemUiVisibility = (StatusBarVisibility)uiOptions;
            }
        }

        /// <summary>
        /// Detects GoToFullScreen() disabled and re-enables it.
        /// </summary>
        /// <param name="visibility"></param>
        public async void OnSystemUiVisibilityChange([Android.Runtime.GeneratedEnum] StatusBarVisibility visibility)
        {
            // A visibility of 0 means the bars have become visible again; after a non-zero event
            // sets the delay to 3, fullscreen is re-applied 3000 ms later.
            if (visibility == 0)
            {
                if (_navBarVisibilityDelay > 0)
                {
                    await Task.Delay(_navBarVisibilityDelay * 1000);
                    GoToFullScreen();
                }
            }
            else
            {
                _navBarVisibilityDelay = 3;
            }
        }

        private async void MainActivityInstance_OnAppPause(object sender, EventArgs e)
        {
            // Only local playback is paused in the background; a cast session keeps playing on the
            // receiver.
            if (_exoPlayer != null && _currentPlayer == _exoPlayer && Element != null)
            {
                // The position is saved before Stop(true) resets the player, so UpdatePlayerUrl
                // can seek back to it on resume.
                _currentPlayTime = CurrentPosition;
                Element.PauseCommand.Execute(null);
                await MainThread.InvokeOnMainThreadAsync(() => _exoPlayer.Stop(true));
            }
            _isInBackground = true;
        }

        private async void MainActivityInstance_OnAppResume(object sender, EventArgs e)
        {
            if (_exoPlayer != null && _currentPlayer == _exoPlayer && Element != null )
            {
                // Shows buffering while the source is re-prepared, until OnPlayerStateChanged
                // reports ready.
                Element.IsBuffering = true;

                // Re-prepares the source; SetUpPlayer then seeks to the position saved on pause.
                await UpdatePlayerUrl();
            }
            _isInBackground = false;
        }

        #endregion

        private async void ConnectivityService_ConnectivityChanged(object sender, CyleRia.Contracts.Services.ConnectivityChangedEventArgs e)
        {
            // Reloads only while playing locally from a remote source, and only on the change to
            // connected, not on repeated connected events.
            if(_currentPlayer == _exoPlayer 
                && MediaSourceBuilder.IsRemoteMediaSource(Android.Net.Uri.Parse(Element.VideoSource))
                && e.IsConnected 
                && _prevConnectinState != e.IsConnected)
            {
                // The position is saved only when it lies within the media; otherwise the
                // previously saved _currentPlayTime is kept.
                if (CurrentPosition > 0
                    && CurrentPosition <= Duration)
                {   
                    _currentPlayTime = CurrentPosition;
                }
                
                await UpdatePlayerUrl();
            }
            // Updated on every event, including ignored ones, so that the next change is detected.
            _prevConnectinState = e.IsConnected;
        }

        private void _linearLayout_Click(object sender, EventArgs e)
        {
            // Toggles the local controller on each tap of the layout; the click is ignored if the
            // local view has already been released.
            if (_localPlayerView != null)
            {
                if (_localPlayerView.IsControllerVisible)
                {
                    _localPlayerView.HideController();
                }
                else
                {
                    _localPlayerView.ShowController();
                }
            }
        }

        private async void SetBottomMargin(int margin)
        {
            // Returns without touching the element after teardown.
            if (_disposed)
            {
                return;
            }

            Element?.SetBottomMargin(margin);
            await Task.Delay(300);
        }

        #region IExoPlayerEventListener

        void IPlayerEventListener.OnPlayerStateChanged(bool playWhenReady, int playbackState)
        {
            switch (playbackState)
            {
                // Both players report here; end, buffering, ready and idle are mapped onto the
                // element's IsBuffering flag or its completion callback.
                case Player.StateEnded:
                    HandleEndOfMedia();
                    break;
                // Idle also counts as buffering, so after a Stop(true) the element shows loading
                // until the player becomes ready again.
                case Player.StateBuffering:
                    if (Element != null)
                    {
                        Element.IsBuffering = true;
                    }
                    break;
                case Player.StateReady:
                    if (Element != null)
                    {
                        Element.IsBuffering = false;
                    }
                    break;
                case Player.StateIdle:
                    if (Element != null)
                    {
                        Element.IsBuffering = true;
                    }
                    break;
            }
        }

        void IPlayerEventListener.OnTimelineChanged(Timeline timeline, int reason)
        {
        }

        void IPlayerEventListener.OnLoadingChanged(bool isLoading)
        {
        }

        void IPlayerEventListener.OnIsPlayingChanged(bool isPlaying)
        {
        }

        void IPlayerEventListener.OnPositionDiscontinuity(int reason)
        {
            // A seek marks the element as buffering until the player reports StateReady.
            if (Player.DiscontinuityReasonSeek == reason)
            {
                Element.IsBuffering = true;
            }
        }

        void IPlayerEventListener.OnPlayerError(ExoPlaybackException error)
        {
            // Only the cause of the error is logged and passed on to the element.
            LogHelper.Error(null, error.Cause.ToString());
            Element?.OnMediaErrorOccurred(error.Cause.ToString(), null);
        }

        void IPlayerEventListener.OnTracksChanged(TrackGroupArray trackGroups, Com.Google.Android.Exoplayer2.Trackselection.TrackSelectionArray trackSelections) { }

        void IPlayerEventListener.OnSeekProcessed()
        {
            // Reaching the exact end by seeking while playing counts as completion; a seek at or
            // past the end in other cases only clears buffering.
            if (_currentPlayer != null 
                && CurrentPosition == Duration
                && IsPlaying)
            {
                HandleEndOfMedia();
            }
            else if (CurrentPosition >= Duration)
            {
                Element.IsBuffering = false;
            }

            // While offline, a remote source that is idle or buffering after a seek keeps showing
            // buffering until connectivity returns.
            if (MediaSourceBuilder.IsRemoteMediaSource(Android.Net.Uri.Parse(Element.VideoSource)) 
                && !_connectivityService.IsConnected)
            {
                if (_currentPlayer.PlaybackState == Player.StateIdle || _currentPlayer.PlaybackState == Player.StateBuffering)
                {
                    Element.IsBuffering = true;
                }
            }
        }

        void IPlayerEventListener.OnPlaybackParametersChanged(PlaybackParameters playbackParameters)
        {
        }

        void IPlayerEventListener.OnPlaybackSuppressionReasonChanged(int playbackSuppressionReason)
        {
        }

        void IPlayerEventListener.OnRepeatModeChanged(int repeatMode)
        {
        }

        void IPlayerEventListener.OnShuffleModeEnabledChanged(bool shuffleModeEnabled)
        {
        }

        #endregion

        #region IVisibilityListener

        /// <summary>
        /// visibility is that of the local controller. On tablets the element's bottom margin
        /// follows the controls' height in dp; for example, 144 px at density 3.0 gives 48.
        /// </summary>
        public void OnVisibilityChange(int visibility)
        {
            // Gone means the local controller hid itself; on tablets the bottom margin is cleared
            // and fullscreen re-applied, while Visible adds the margin back.
            if (visibility == (int)ViewStates.Gone)
            {
                Element?.HideBackCommand?.Execute(null);
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    SetBottomMargin(0);
                    GoToFullScreen();
                }
            }
            else if (visibility == (int)ViewStates.Visible)
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    // The controls' background height is in pixels, so dividing by the display
                    // density gives the margin in dp.
                    SetBottomMargin((int)(_localPlayerView.FindViewById(Resource.Id.exo_controls_background).Height / this.Resources.DisplayMetrics.Density));
                }

                Element?.DisplayBackCommand.Execute(null);
            }
        }

        #endregion

        #region ISessionAvailabilityListener

        public async void OnCastSessionAvailable()
        {
            // Called when a cast session starts; playback moves to the cast player at the local
            // position.
            await SetCurrentPlayer(_castPlayer);
        }

        public async void OnCastSessionUnavailable()
        {
            // When the session ends, playback returns to ExoPlayer, and the media server is
            // stopped because no receiver needs the served file any more.
            await SetCurrentPlayer(_exoPlayer);
            
            if (_mediaServer.Active)
            {
                _mediaServer.Stop();
            }
        }

        private async Task SetCurrentPlayer(IPlayer currentPlayer)
        {
            // Switching to the already active player is a no-op, which stops repeated session
            // callbacks from reloading media.
            if (_currentPlayer == currentPlayer)
            {
                return;
            }

            if (currentPlayer == _exoPlayer)
            {
                // Removing before adding keeps exactly one Click subscription, however many times
                // local playback is selected.
                _linearLayout.Click -= _linearLayout_Click;
                _linearLayout.Click += _linearLayout_Click;
                _localPlayerView.Visibility = ViewStates.Visible;
                _castControlView.Hide();
            }
            else
            {
                _linearLayout.Click -= _linearLayout_Click;
                _localPlayerView.Visibility = ViewStates.Gone;
                _castControlView.Show();
            }

            // Stays C.TimeUnset with playWhenReady false when there was no earlier player or it
            // had ended, so the new player starts without resuming an old position.
            long playbackPositionMs = C.TimeUnset;
            bool playWhenReady = false;

            if (_currentPlayer != null)
            {
                int playbackState = _currentPlayer.PlaybackState;
                if (playbackState != Player.StateEnded)
                {
                    playbackPositionMs = _currentPlayer.CurrentPosition;
                    playWhenReady = _currentPlayer.PlayWhenReady;
                }
                // The old player is reset with Stop(true) only after its position and play state
                // have been read.
                _currentPlayer.Stop(true);
            }

            _currentPlayer = currentPlayer;

            // Begin playback on the new player.
            if (currentPlayer == _exoPlayer)
            {
                if (Element != null)
                {
                    Element.IsCasting = false;
                }

                if (_mediaServer.Active)
                {
                    _mediaServer.Stop();
                }

                // Prepares the stored _source and seeks to the position taken from the previous
                // player.
                await MainThread.InvokeOnMainThreadAsync(() => _exoPlayer.Prepare(_source));
                await MainThread.InvokeOnMainThreadAsync(() => _exoPlayer.SeekTo(playbackPositionMs));
            }
            else if (currentPlayer == _castPlayer)
            {
                if (Element != null)
                {
                    Element.IsCasting = true;
                }

                var sourceUri = Android.Net.Uri.Parse(Element.VideoSource);
                
                //Check to prevent rebuffering when returning from application background
                var isSameSource = MediaSourceBuilder.AreCastUrlsEqual(Context, sourceUri, _castContext, _mediaServer);
                if (isSameSource)
                {
                    if (_castPlayer.PlaybackState == Player.StateBuffering)
                    {
                        Element.IsBuffering = true;
                    }
                    else
                    {
                        Element.IsBuffering = false;
                    }
                    // The label is refreshed even when the item is not reloaded, because the
                    // connected device may have changed.
                    SetCastLabel();
                    return;
                }

                if(Android.Webkit.URLUtil.IsHttpsUrl(sourceUri.ToString()) || Android.Webkit.URLUtil.IsHttpUrl(sourceUri.ToString()))
                {
                    var mediaItem = _mediaSourceBuilder.BuildMediaQueueItem(sourceUri, Element.Caption);
                    // The cast item starts at the position taken from the previous player, so
                    // playback continues where local playback stopped.
                    _castPlayer.LoadItem(mediaItem, playbackPositionMs);
                }
                else
                {
                    if (!_mediaServer.Active)
                    {
                        _mediaServer.CreateWebServer(BaseRoute);
                        _mediaServer.Run();
                    }

                    var uri = _mediaServer.GetMediaUri(sourceUri, Context);
                    var mediaItem = _mediaSourceBuilder.BuildMediaQueueItem(uri, Element.Caption);
                    _castPlayer.LoadItem(mediaItem, playbackPositionMs);
                }

                SetCastLabel();
            }
            
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                //Keep the video paused when the app is in the background.
                if (currentPlayer == _exoPlayer && _isInBackground)
                {
                    // In the background, local playback stays paused, and the position is kept in
                    // _currentPlayTime; C.TimeUnset is negative, so in that case SetUpPlayer skips
                    // the seek.
                    playWhenReady = false;
                    _currentPlayTime = playbackPositionMs;
                }

                // The new player takes the previous player's play state, so a paused video stays
                // paused after a switch.
                currentPlayer.PlayWhenReady = playWhenReady;
            });
        }

        private void SetCastLabel()
        {
            // Falls back to a generic label when there is no session or device name.
            var castDeviceName = _castContext.SessionManager.CurrentCastSession?.CastDevice?.FriendlyName;
            if (string.IsNullOrEmpty(castDeviceName))
            {
                castLabel.Text = "Casting...";
            }
            else
            {
                castLabel.Text = $"Casting to {castDeviceName}";
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // When the renderer is disposed before DisposeCommand has run, the teardown is run
            // here and flagged as forced, so that an active cast session is also stopped.
            if (!_disposed)
            {
                _forcedTermination = true;
                Element?.DisposeCommand.Execute(null);
            }

            base.Dispose(disposing);
        }
    }
}
