/*
 * Lists the playback states a video player control can report, from Unknown to Error.
 */
namespace CyleRia.Controls.VideoPlayer
{
    public enum MediaStateEnum
    {
        Unknown,
        Stopped,
        Starting,
        Playing,
        Seeking,
        Paused,
        Loaded,
        Finished,
        Error
    }
}
