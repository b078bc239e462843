// Stands in for the Android head's VideoPlayerRenderer (ExoPlayer and Google Cast are not here): opens the video source and reports to the VideoPlayer control as the native player would.
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CyleRia.Controls.VideoControl;
using CyleRia.Controls.VideoPlayer;
using Xamarin.Forms;

namespace CyleRia.AndroidHost
{
    /// <summary>
    /// Made for each VideoPlayer that reaches the screen. When the player gets its VideoSource it
    /// opens it (a stream from the server, or a local file) and calls OnMediaLoaded, or
    /// OnMediaErrorOccurred when it can't; its playback commands change and print the state.
    /// Nothing is decoded or shown.
    /// </summary>
    internal sealed class VideoPlayerRenderer
    {
        private static readonly HttpClient Http = new HttpClient();

        private static readonly ConditionalWeakTable<VideoPlayer, VideoPlayerRenderer> Renderers = new ConditionalWeakTable<VideoPlayer, VideoPlayerRenderer>();

        private readonly VideoPlayer _element;
        private readonly PhoneConsole _console;
        private bool _disposed;

        private VideoPlayerRenderer(VideoPlayer element, PhoneConsole console)
        {
            _element = element;
            _console = console;

            element.PlayCommand = new Command(() => SetState(MediaStateEnum.Playing, "playing"));
            element.PauseCommand = new Command(() => SetState(MediaStateEnum.Paused, "paused"));
            element.StopCommand = new Command(() => SetState(MediaStateEnum.Stopped, "stopped"));
            element.SeekCommand = new Command<TimeSpan>(position =>
            {
                var previous = element.MediaState;
                SetState(MediaStateEnum.Seeking, "seek to " + position);
                element.MediaState = previous;
            });
            element.MuteCommand = new Command<bool>(muted =>
            {
                element.IsMuted = muted;
                _console.WriteLine("[player] " + (muted ? "muted" : "sound on"));
            });
            element.DisposeCommand = new Command(() =>
            {
                _disposed = true;
                element.PropertyChanged -= OnElementPropertyChanged;
                _console.WriteLine("[player] released");
            });

            element.PropertyChanged += OnElementPropertyChanged;
        }

        public static void Attach(VideoPlayer element, PhoneConsole console)
        {
            if (Renderers.TryGetValue(element, out _))
            {
                return;
            }

            var renderer = new VideoPlayerRenderer(element, console);
            Renderers.Add(element, renderer);
            renderer.Open();
        }

        /// <summary>
        /// The end of the media reached (the host's "player end").
        /// </summary>
        public static void End(VideoPlayer element, PhoneConsole console)
        {
            console.WriteLine("[player] end of media");
            element.OnMediaCompleted();
        }

        private void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VideoPlayer.VideoSourceProperty.PropertyName)
            {
                Open();
            }
        }

        private void SetState(MediaStateEnum state, string what)
        {
            _console.WriteLine("[player] " + what);
            _element.MediaState = state;
        }

        private async void Open()
        {
            var source = _element.VideoSource;
            if (string.IsNullOrWhiteSpace(source))
            {
                return;
            }

            _element.DisplayBackCommand?.Execute(null);
            _element.IsBuffering = true;
            _console.WriteLine("[player] open " + source);

            var error = await Task.Run(() => Check(source));

            if (_disposed || source != _element.VideoSource)
            {
                return;
            }

            _element.IsBuffering = false;

            if (error != null)
            {
                _console.WriteLine("[player] error: " + error);
                _element.OnMediaErrorOccurred(error);
                return;
            }

            if (_element.AutoPlay)
            {
                _element.PlayCommand.Execute(null);
            }

            _element.OnMediaLoaded();
        }

        /// <summary>
        /// Null when the source can be read; else why not.
        /// </summary>
        private static async Task<string> Check(string source)
        {
            if (!Uri.TryCreate(source, UriKind.Absolute, out var uri) || uri.IsFile)
            {
                return File.Exists(source) ? null : "no such file " + source;
            }

            try
            {
                using (var response = await Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead))
                {
                    return response.IsSuccessStatusCode ? null : "the server answered " + (int)response.StatusCode;
                }
            }
            catch (HttpRequestException exception)
            {
                return exception.Message;
            }
        }
    }
}
