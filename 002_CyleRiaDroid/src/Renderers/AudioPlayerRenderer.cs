using System;
using Android.Views;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Audio;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Ext.Cast;
using Com.Google.Android.Exoplayer2.UI;
using Android.Net;
using CyleRia.Droid.Media;
using CyleRia.Droid.Renderers;
using CyleRia.Controls;
using CyleRia.Helpers;
using CyleRia.Droid.Services;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using CyleRia.Contracts.Services;
using Android.Gms.Cast.Framework;
using Plugin.CurrentActivity;
using Android.Webkit;
using CyleRia.Droid.Media.DataSource;
using Android.Gms.Cast;
using Android.Widget;
using AndroidX.MediaRouter.App;
using Prism.Ioc;
using CyleRia.Droid.DI;
using Android.Graphics;
using System.Threading.Tasks;
using static CyleRia.Controls.VideoPlayer;
using Xamarin.Essentials;

[assembly: ExportRenderer(typeof(AudioPlayer), typeof(AudioPlayerRenderer))]
namespace CyleRia.Droid.Renderers
{
    /// <summary>
    /// Implements both player-event and session-availability listeners, so one instance receives
    /// events from the ExoPlayer, the Cast player and cast session changes alike.
    /// </summary>
    public class AudioPlayerRenderer : ViewRenderer<AudioPlayer, LinearLayout>, IPlayerEventListener, Com.Google.Android.Exoplayer2.Ext.Cast.ISessionAvailabilityListener
    {
        private Com.Google.Android.Exoplayer2.SimpleExoPlayer _exoPlayer;
        private PlayerView _localPlayerView;
        private readonly IMediaSourceBuilder _mediaSourceBuilder;
        private MediaPlayerServiceConnection _mediaPlayerServiceConnection;
        private Intent _mediaPlayerServiceIntent;
        private LinearLayout _linearLayout;
        internal AudioPlayerServiceBinder binder;
        private IConnectivityService _connectivityService;
        /// <summary>
        /// Position in ms captured on reconnect; SetUpPlayer seeks to it only when it exceeds 1000
        /// and then resets it to 0.
        /// </summary>
        private long _currentPlayTime;
        /// <summary>
        /// Last connectivity value seen; starts false, so the first connected event counts as a
        /// reconnect.
        /// </summary>
        private bool _prevConnectionState { get; set; }

        public int AudioSessionId => _exoPlayer?.AudioSessionId ?? 0;
        public int BufferPercentage => 0;
        /// <summary>
        /// Position and duration come from whichever player is current, and are 0 when none is set.
        /// </summary>
        public long CurrentPosition => _currentPlayer?.CurrentPosition ?? 0;
        public long Duration => _currentPlayer?.Duration ?? 0;

        public Action MediaStateChangedAction { get; set; }
        /// <summary>
        /// State to return to after a seek or reconnect; it starts as Unknown, which SetUpPlayer
        /// treats like Playing.
        /// </summary>
        public MediaStateEnum _prevMediaState { get; private set; }

        /// <summary>
        /// Stored on the Element, so setting it needs an attached Element; every write also fires
        /// MediaStateChangedAction.
        /// </summary>
        public MediaStateEnum MediaState
        {
            get => Element.MediaState;
            private set
            {
                Element.MediaState = value;
                MediaStateChangedAction?.Invoke();
            }
        }

        private bool IsPlaying => _currentPlayer != null && _currentPlayer.IsPlaying;

        private CastContext _castContext;
        private PlayerControlView _castControlView;
        private CastPlayer _castPlayer;
        private IPlayer _currentPlayer;
        public bool IsCastSessionAvailable => _castPlayer.IsCastSessionAvailable;
        /// <summary>
        /// Last built media source, reused by SetCurrentPlayer to re-prepare the ExoPlayer when
        /// casting ends.
        /// </summary>
        private IMediaSource _source;
        private readonly IMediaServer _mediaServer;
        private const string BaseRoute = "/media";
        public bool PlayWhenReady => _currentPlayer != null && _currentPlayer.PlayWhenReady;
        /// <summary>
        /// _disposed is set at the end of DisposeCommand so Dispose does not run it twice;
        /// _forcedTermination marks cleanup that came from Dispose.
        /// </summary>
        private bool _disposed;
        private bool _forcedTermination;
        private TextView castLabel;


        /// <summary>
        /// JNI constructor: the services are not resolved here, so those fields stay null on this
        /// path.
        /// </summary>
        public AudioPlayerRenderer(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        { }

        /// <summary>
        /// Services come from the App's container and the cast context from SplashActivity, so both
        /// must exist before the renderer is created.
        /// </summary>
        public AudioPlayerRenderer(Context context) : base(context)
        {
            var container = (Xamarin.Forms.Application.Current as App)?.Container;
            _connectivityService = container.Resolve<IConnectivityService>();
            _mediaSourceBuilder = container.Resolve<IMediaSourceBuilder>();
            _prevMediaState = MediaStateEnum.Unknown;
            _mediaServer = container.Resolve<IMediaServer>();
            _castContext = SplashActivity.CastContext;
        }

        protected override async void OnElementChanged(ElementChangedEventArgs<AudioPlayer> e)
        {
            base.OnElementChanged(e);

            if (Element is AudioPlayer audioPlayerView)
            {
                // The control is built and the URL loaded only on first attach, not when the
                // element is swapped.
                if (e.OldElement == null)
                {
                    await UpdateOrCreateMediaElement();
                    await UpdatePlayerUrl(audioPlayerView.AudioUrl);
                }
            }
        }

        protected override async void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A new AudioUrl reloads the player before the base class handles the change.
            if (sender is AudioPlayer audioPlayerView && e.PropertyName == AudioPlayer.AudioUrlProperty.PropertyName)
            {
                await UpdatePlayerUrl(audioPlayerView.AudioUrl);
            }

            base.OnElementPropertyChanged(sender, e);
        }

        private async Task UpdateOrCreateMediaElement()
        {
            if (Control == null)
            {
                LogHelper.Debug("AudioPlayer: creating control");
                _linearLayout = new LinearLayout(Context);
                _linearLayout.SetBackgroundColor(Android.Graphics.Color.Black);
                _linearLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                // A timeout of 0 keeps the controller visible instead of auto-hiding it.
                _localPlayerView = new PlayerView(Context) { ControllerHideOnTouch = false, ControllerShowTimeoutMs = 0 };
                _linearLayout.AddView(_localPlayerView, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
                // The cast controls start invisible and are shown only while the Cast player is
                // current.
                _castControlView = new PlayerControlView(Context) { ShowTimeoutMs = 0, Visibility = Android.Views.ViewStates.Invisible };
                castLabel = _castControlView.FindViewById<TextView>(Resource.Id.castingLabel);
                castLabel.Visibility = Android.Views.ViewStates.Visible;
                _linearLayout.AddView(_castControlView, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
                // Removing before adding keeps a single subscription if this path ever runs again.
                _connectivityService.ConnectivityChanged -= ConnectivityService_ConnectivityChanged;
                _connectivityService.ConnectivityChanged += ConnectivityService_ConnectivityChanged;
                SetNativeControl(_linearLayout);

                // The cleanup order matters: listeners and the service binding are released first,
                // then the local player and views; the media server keeps running while a cast
                // session exists so the receiver can still fetch files.
                this.Element.DisposeCommand = new Command(() =>
                {
                    // Casting is stopped only when cleanup came from Dispose while the Cast player
                    // was active.
                    if (_forcedTermination && _currentPlayer == _castPlayer && _castPlayer != null && _castPlayer.IsCastSessionAvailable)
                    {
                        Element?.StopCastingCommand.Execute(null);
                    }

                    if (_connectivityService != null)
                    {
                        _connectivityService.ConnectivityChanged -= ConnectivityService_ConnectivityChanged;
                    }

                    if (_mediaPlayerServiceConnection != null)
                    {
                        Context.UnbindService(_mediaPlayerServiceConnection);
                        _mediaPlayerServiceConnection = null;
                    }
                    if (_castPlayer != null)
                    {
                        _castPlayer.RemoveListener(this);
                        _castPlayer.SetSessionAvailabilityListener(null);
                    }
                    // The local player is released only with no cast session available.
                    if (_currentPlayer != null && !_castPlayer.IsCastSessionAvailable)
                    {
                        ClearPlayerResources();
                        if (_mediaServer != null && _mediaServer.Active)
                        {
                            _mediaServer.Stop();
                        }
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

                    _mediaSourceBuilder?.Dispose();
                    _disposed = true;
                });

                // Stops remote playback, ends the session, and stops the media server, resolving
                // it afresh from the container.
                Element.StopCastingCommand = new Command(() =>
                {
                    var castSession = SplashActivity.CastContext.SessionManager.CurrentCastSession;
                    if (castSession != null)
                    {
                        castSession.RemoteMediaClient.Stop();
                        // The session is ended after stopping playback. The media server that
                        // served local files to the receiver is then no longer needed.
                        SplashActivity.CastContext.SessionManager.EndCurrentSession(true);
                        castSession.Dispose();
                    }
                    var container = (Xamarin.Forms.Application.Current as App)?.Container;
                    var server = container != null ? container.Resolve<IMediaServer>() : null;
                    if (server != null && server.Active)
                    {
                        server.Stop();
                    }
                });

                // The short delay lets layout measure the progress bar; its pixel height divided
                // by density gives the bottom margin in density-independent units.
                await Task.Delay(100);
                Element.SetBottomMargin(_localPlayerView.FindViewById(Resource.Id.exo_progress).Height / Resources.DisplayMetrics.Density);
            }
        }

        private async Task UpdatePlayerUrl(string url)
        {
            // Empty or whitespace URLs are ignored and the current player is left as it is.
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            // When the Cast player is current, ClearPlayerResources leaves the old ExoPlayer
            // alone, so it is released here before a new one replaces it.
            if (_exoPlayer != null && _currentPlayer != null && _currentPlayer == _castPlayer)
            {
                _exoPlayer.RemoveListener(this);
                _exoPlayer.Release();
                _exoPlayer.Dispose();
            }

            // Releases the current ExoPlayer; this does nothing when the Cast player is current.
            if (_currentPlayer != null)
            {
                ClearPlayerResources();
            }

            // Buffering stays on until a state callback or the cast branch clears it.
            Element.IsBuffering = true;
            var audioAttributes = new AudioAttributes.Builder().Build();
            audioAttributes.Usage = C.UsageMedia;
            audioAttributes.ContentType = C.ContentTypeMusic;

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // The ExoPlayer is built on the main thread; passing true to SetAudioAttributes
                // lets it manage audio focus.
                _exoPlayer = new SimpleExoPlayer.Builder(Android.App.Application.Context).Build();
                _exoPlayer.SetAudioAttributes(audioAttributes, true);
                _exoPlayer.AddListener(this);
                _exoPlayer.SetHandleWakeLock(true);
            });

            _localPlayerView.Player = _exoPlayer;

            var localButton = _localPlayerView.FindViewById<MediaRouteButton>(Resource.Id.localMediaRouteButton);
            CastButtonFactory.SetUpMediaRouteButton(Context, localButton);

            // The Cast player is created once and reused for later URLs.
            if (_castPlayer == null)
            {
                _castPlayer = new CastPlayer(_castContext);
                _castPlayer.AddListener(this);
                _castPlayer.SetSessionAvailabilityListener(this);
            }

            _castControlView.Player = _castPlayer;

            var castButton = _castControlView.FindViewById<MediaRouteButton>(Resource.Id.localMediaRouteButton);
            CastButtonFactory.SetUpMediaRouteButton(Context, castButton);

            try
            {
                var sourceUri = Android.Net.Uri.Parse(url);
                _source = _mediaSourceBuilder.BuildMediaSource(sourceUri);

                if (_castPlayer.IsCastSessionAvailable)
                {
                    Element.IsCasting = true;
                    _currentPlayer = _castPlayer;

                    // If the receiver is already playing this URL, it is kept as is, and buffering
                    // is copied from the cast state.
                    if (MediaSourceBuilder.AreCastUrlsEqual(Context, sourceUri, _castContext, _mediaServer))
                    {
                        if (_castPlayer.PlaybackState == C.StateBuffering)
                        {
                            Element.IsBuffering = true;
                        }
                        else
                        {
                            Element.IsBuffering = false;
                        }

                        // The early return skips the shared SetUpPlayer call at the end.
                        await SetUpPlayer();

                        // The background audio service is not needed while casting, so it is
                        // unbound.
                        if (_mediaPlayerServiceConnection != null)
                        {
                            Context.UnbindService(_mediaPlayerServiceConnection);
                            _mediaPlayerServiceConnection = null;
                        }

                        SetCastLabel();
                        return;
                    }
                    else
                    {
                        await MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            // Resets the Cast player before a new item is loaded.
                            _currentPlayer.Stop(true);
                        });

                        _source = _mediaSourceBuilder.BuildMediaSource(sourceUri);

                        // HTTP and HTTPS URLs go straight to the receiver; other URIs, such as
                        // local files, are served through the media server so the receiver can
                        // reach them.
                        if (URLUtil.IsHttpsUrl(sourceUri.ToString()) || URLUtil.IsHttpUrl(sourceUri.ToString()))
                        {
                            var mediaItem = _mediaSourceBuilder.BuildMediaQueueItem(sourceUri, Element.Title);
                            // C.TimeUnset lets the item start at its default position.
                            _castPlayer.LoadItem(mediaItem, C.TimeUnset);
                        }
                        else
                        {
                            if (!_mediaServer.Active)
                            {
                                _mediaServer.CreateWebServer(BaseRoute);
                                _mediaServer.Run();
                            }

                            var serverUri = _mediaServer.GetMediaUri(sourceUri, Context);
                            var mediaItem = _mediaSourceBuilder.BuildMediaQueueItem(serverUri, Element.Title);
                            _castPlayer.LoadItem(mediaItem, C.TimeUnset);
                            _currentPlayer = _castPlayer;
                        }

                        if (_mediaPlayerServiceConnection != null)
                        {
                            Context.UnbindService(_mediaPlayerServiceConnection);
                            _mediaPlayerServiceConnection = null;
                        }

                        SetCastLabel();
                    }
                }
                else
                {
                    Element.IsCasting = false;

                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        _exoPlayer.Prepare(_source);
                    });

                    // The local player becomes current after Prepare, and the background service
                    // is bound only if it is not bound already.
                    _currentPlayer = _exoPlayer;

                    if (_mediaPlayerServiceConnection == null)
                    {
                        InitilizeMedia();
                    }
                }

                await SetUpPlayer();
            }
            catch (Exception ex)
            {
                // Failures are only logged; IsBuffering stays true in that case.
                LogHelper.Error(ex);
            }
        }

        private void SetCastLabel()
        {
            // Uses the receiver's friendly name when the session has one, or a generic label
            // otherwise.
            var deviceName = _castContext.SessionManager.CurrentCastSession?.CastDevice?.FriendlyName;
            if (string.IsNullOrEmpty(deviceName))
            {
                castLabel.Text = "Casting...";
            }
            else
            {
                castLabel.Text = $"Casting to {deviceName}";
            }
        }

        public async Task SetUpPlayer()
        {
            // Positions of 1000 ms or less are not restored. For example, a saved 45000 is sought
            // to and then reset to 0.
            if (_currentPlayTime > 1000)
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    _currentPlayer.SeekTo(_currentPlayTime);
                });
                _currentPlayTime = 0;
            }

            // Playback resumes unless the previous state was something other than Unknown or
            // Playing. For example, paused before a reconnect means it stays paused.
            if (_prevMediaState == MediaStateEnum.Unknown || _prevMediaState == MediaStateEnum.Playing)
            {
                await MainThread.InvokeOnMainThreadAsync(() => _currentPlayer.PlayWhenReady = true);
                MediaState = MediaStateEnum.Playing;
            }
            else
            {
                await MainThread.InvokeOnMainThreadAsync(() => _currentPlayer.PlayWhenReady = false);

                MediaState = MediaStateEnum.Paused;
            }


            // Shows the view for the current player and sets the bottom margin from that view's
            // progress bar height.
            if (_currentPlayer == _exoPlayer)
            {
                _castControlView.Hide();
                _localPlayerView.Visibility = ViewStates.Visible;
                await Task.Delay(100);
                Element.SetBottomMargin(_localPlayerView.FindViewById(Resource.Id.exo_progress).Height / Resources.DisplayMetrics.Density);
            }
            else
            {
                _localPlayerView.Visibility = ViewStates.Gone;
                _castControlView.Show();
                await Task.Delay(100);
                Element.SetBottomMargin(_castControlView.FindViewById(Resource.Id.exo_progress).Height / Resources.DisplayMetrics.Density);
            }
        }

        private void InitilizeMedia()
        {
            // Binds AudioPlayerService with AutoCreate, and the connection object receives this
            // renderer.
            _mediaPlayerServiceIntent = new Intent(Context.ApplicationContext, typeof(AudioPlayerService));
            _mediaPlayerServiceConnection = new MediaPlayerServiceConnection(this);
            Context.BindService(_mediaPlayerServiceIntent, _mediaPlayerServiceConnection, Bind.AutoCreate);
        }

        public void Pause()
        {
            // Sets the state directly; the player callbacks may then set MediaState again.
            _currentPlayer.PlayWhenReady = false;
            MediaState = MediaStateEnum.Paused;
        }

        public void Start()
        {
            _currentPlayer.PlayWhenReady = true;
            MediaState = MediaStateEnum.Playing;
        }

        public void Forward()
        {
            if (_currentPlayer == null)
            {
                return;
            }

            // Skips 20 s ahead, clamped to Duration. For example, at 50000 of 60000, 70000 becomes
            // 60000.
            var seekTime = _currentPlayer.CurrentPosition + 20000;
            _currentPlayer.SeekTo(seekTime > Duration ? Duration : seekTime);
        }

        public void Backward()
        {
            if (_currentPlayer == null)
            {
                return;
            }

            // Skips 20 s back, floored at 0. For example, 15000 becomes -5000 and then 0.
            var seekTime = _currentPlayer.CurrentPosition - 20000;
            _currentPlayer.SeekTo(seekTime < 0 ? 0 : seekTime);
        }

        public void Stop(bool reset = false)
        {
            // With no player, only MediaState changes to Stopped.
            _currentPlayer?.Stop(reset);
            MediaState = MediaStateEnum.Stopped;
        }

        private async void ConnectivityService_ConnectivityChanged(object sender, CyleRia.Contracts.Services.ConnectivityChangedEventArgs e)
        {
            // Reloads only when the local player exists and is not playing, and the connection has
            // just gone from off to on; the position is saved so SetUpPlayer can seek back to it.
            if (_exoPlayer != null && !_exoPlayer.IsPlaying && e.IsConnected && _prevConnectionState != e.IsConnected)
            {
                _currentPlayTime = _exoPlayer.CurrentPosition;

                await UpdatePlayerUrl(Element.AudioUrl);
            }

            _prevConnectionState = e.IsConnected;
            // Recorded after any reload, so it shapes the next SetUpPlayer and whether it resumes
            // or stays paused.
            _prevMediaState = MediaState;
        }

        private void ClearPlayerResources()
        {
            // The cast player is never released here, because it is reused across URLs and its
            // session outlives the local player.
            if (_currentPlayer == null || _currentPlayer == _castPlayer)
            {
                return;
            }

            if (_currentPlayer.IsPlaying)
            {
                _currentPlayer.Stop();
            }

            _currentPlayer.RemoveListener(this);

            // Clearing _currentPlayer afterwards makes later checks treat the renderer as having
            // no player.
            _currentPlayer.Release();
            _currentPlayer.Dispose();
            _currentPlayer = null;
        }

        #region CastPlayer Listener
        void IPlayerEventListener.OnPlayerStateChanged(bool playWhenReady, int playbackState)
        {
            // Ended maps to Finished; the other states only toggle IsBuffering, and Element is
            // checked because callbacks can arrive after detach.
            if (playbackState == C.StateEnded)
            {
                if (Element != null)
                {
                    Element.IsBuffering = false;
                    MediaState = MediaStateEnum.Finished;
                }
            }
            else if (playbackState == C.StateBuffering)
            {
                if (Element != null)
                {
                    Element.IsBuffering = true;
                }
            }
            else if (playbackState == C.StateReady)
            {
                if (Element != null)
                {
                    Element.IsBuffering = false;
                }
            }
            else if (playbackState == C.StateIdle)
            {
                if (Element != null)
                {
                    Element.IsBuffering = false;
                }
            }
        }

        void IPlayerEventListener.OnTimelineChanged(Com.Google.Android.Exoplayer2.Timeline timeline, int reason)
        {
        }

        void IPlayerEventListener.OnLoadingChanged(bool isLoading)
        {
        }

        void IPlayerEventListener.OnIsPlayingChanged(bool isPlaying)
        {
            // Applies only before the end, so a finished track keeps the Finished state from the
            // state callback.
            if (isPlaying && CurrentPosition < Duration)
            {
                MediaState = MediaStateEnum.Playing;
            }
            else if (!isPlaying && CurrentPosition < Duration)
            {
                MediaState = MediaStateEnum.Paused;
            }
        }

        void IPlayerEventListener.OnPositionDiscontinuity(int reason)
        {
            // Remembers the state before a user or adjusted seek so OnSeekProcessed can restore
            // it.
            if (reason == Player.DiscontinuityReasonSeek || reason == Player.DiscontinuityReasonSeekAdjustment)
            {
                _prevMediaState = MediaState;
                MediaState = MediaStateEnum.Seeking;
            }
        }

        void IPlayerEventListener.OnPlayerError(ExoPlaybackException error)
        {
        }

        void IPlayerEventListener.OnTracksChanged(Com.Google.Android.Exoplayer2.Source.TrackGroupArray trackGroups, Com.Google.Android.Exoplayer2.Trackselection.TrackSelectionArray trackSelections)
        {
        }

        void IPlayerEventListener.OnSeekProcessed()
        {
            // Restores the remembered state, then replaces it with Playing or Paused from the live
            // player unless playback is at the end.
            MediaState = _prevMediaState;
            if (IsPlaying && CurrentPosition < Duration)
            {
                MediaState = MediaStateEnum.Playing;
            }
            else if (!IsPlaying && CurrentPosition < Duration)
            {
                MediaState = MediaStateEnum.Paused;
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

        #region CastSessionListenerActions
        // Call back On Cast Session Available
        public async void OnCastSessionAvailable()
        {
            await SetCurrentPlayer(_castPlayer);
        }

        // Call back On Cast Session Unavailable
        public async void OnCastSessionUnavailable()
        {
            // Returns to the local player and stops the media server once the receiver no longer
            // needs it.
            await SetCurrentPlayer(_exoPlayer);

            if (_mediaServer.Active)
            {
                _mediaServer.Stop();
            }
        }

        // Current Player Controller
        private async Task SetCurrentPlayer(IPlayer currentPlayer)
        {
            if (_currentPlayer == currentPlayer)
            {
                return;
            }

            // Change view visibility controller
            if (currentPlayer == _exoPlayer)
            {
                _localPlayerView.Visibility = ViewStates.Visible;
                _castControlView.Hide();
            }
            else
            {
                _localPlayerView.Visibility = ViewStates.Gone;
                _castControlView.Show();
            }

            // TimeUnset means the new player starts at its default position when there was no
            // previous player or it had ended.
            var playbackPositionMs = Com.Google.Android.Exoplayer2.C.TimeUnset;
            var playWhenReady = false;

            if (_currentPlayer != null)
            {
                var playerState = _currentPlayer.PlaybackState;
                if (playerState != C.StateEnded)
                {
                    playbackPositionMs = _currentPlayer.CurrentPosition;
                    playWhenReady = _currentPlayer.PlayWhenReady;

                }

                _currentPlayer.Stop(true);
            }

            _currentPlayer = currentPlayer;
            if (currentPlayer == _exoPlayer)
            {
                Element.IsCasting = false;

                if (_mediaServer.Active)
                {
                    _mediaServer.Stop();
                }

                // Stop(true) reset the local player, so the saved source is prepared again and
                // sought to the captured position.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    _exoPlayer.Prepare(_source);
                });
                await MainThread.InvokeOnMainThreadAsync(() => _exoPlayer.SeekTo(playbackPositionMs));

                if (_mediaPlayerServiceConnection == null)
                {
                    InitilizeMedia();
                }

            }
            else if (currentPlayer == _castPlayer)
            {
                Element.IsCasting = true;
                var sourceUri = Android.Net.Uri.Parse(Element.AudioUrl);
                // When the receiver already has this URL, the method returns early, so the
                // captured play flag is not applied.
                if (MediaSourceBuilder.AreCastUrlsEqual(Context, sourceUri, _castContext, _mediaServer))
                {
                    if (_castPlayer.PlaybackState == C.StateBuffering)
                    {
                        Element.IsBuffering = true;
                    }
                    else
                    {
                        Element.IsBuffering = false;
                    }

                    if (_mediaPlayerServiceConnection != null)
                    {
                        Context.UnbindService(_mediaPlayerServiceConnection);
                        _mediaPlayerServiceConnection = null;
                    }

                    SetCastLabel();
                    return;
                }
                else
                {
                    if (URLUtil.IsHttpsUrl(sourceUri.ToString()) || URLUtil.IsHttpUrl(sourceUri.ToString()))
                    {
                        var mediaItem = _mediaSourceBuilder.BuildMediaQueueItem(sourceUri, Element.Title);
                        // Loads at the captured position so casting continues where local playback
                        // stopped.
                        _castPlayer.LoadItem(mediaItem, playbackPositionMs);
                    }
                    else
                    {
                        if (!_mediaServer.Active)
                        {
                            _mediaServer.CreateWebServer(BaseRoute);
                            _mediaServer.Run();
                        }

                        var serverUri = _mediaServer.GetMediaUri(sourceUri, Context);
                        var mediaItem = _mediaSourceBuilder.BuildMediaQueueItem(serverUri, Element.Title);
                        _castPlayer.LoadItem(mediaItem, playbackPositionMs);
                    }

                    if (_mediaPlayerServiceConnection != null)
                    {
                        Context.UnbindService(_mediaPlayerServiceConnection);
                        _mediaPlayerServiceConnection = null;
                    }

                    SetCastLabel();
                }
            }

            // Applies the outgoing player's play flag to the new player.
            await MainThread.InvokeOnMainThreadAsync(() => currentPlayer.PlayWhenReady = playWhenReady);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // If DisposeCommand has not run yet, this marks the cleanup as forced, so it also
            // stops casting.
            if (!_disposed)
            {
                _forcedTermination = true;
                Element?.DisposeCommand.Execute(null);
            }

            base.Dispose(disposing);
        }
    }

    public class TouchResponsiveStackLayoutRenderer : VisualElementRenderer<NavigationBarButton>
    {
        public TouchResponsiveStackLayoutRenderer(Context context) : base(context)
        {
        }

        public TouchResponsiveStackLayoutRenderer(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationBarButton> e)
        {
            base.OnElementChanged(e);
            // Cancel is treated like Up, so the button is released when a gesture is cancelled.
            Touch += delegate (object sender, TouchEventArgs e2)
            {

                if (e2.Event.Action == MotionEventActions.Down)
                {
                    Element.ClickedDown();
                }
                else if (e2.Event.Action == MotionEventActions.Up)
                {
                    Element.ClickedUp();
                }
                else if (e2.Event.Action == MotionEventActions.Cancel)
                {
                    Element.ClickedUp();
                }

                // Leaving the event unhandled lets normal touch processing continue.
                e2.Handled = false;
            };
        }

        /// <summary>
        /// The empty override ignores background colors set through this renderer.
        /// </summary>
        public override void SetBackgroundColor(Android.Graphics.Color color)
        {
        }
    }
}
