/*
 * Defines a video player controlled by start with a URL, pause, resume, seek and stop. Events
 * report start, completion, skip, playback state, position and orientation changes, and
 * VideoPlayerState lists the states that stateChanged can carry.
 */
using System;
namespace AppTurismo.Interfaces
{
    public interface IVideoPlayerView
    {
        event EventHandler videoCompleted;
        event EventHandler videoSkipped;
        event EventHandler videoStarted;
        event EventHandler<VideoPlayerState> stateChanged;
        event EventHandler<VideoPlayerPosition> positionChanged;
        event EventHandler<bool> orientationChanged;

        void startPlaying(string videoUrl);
        void stopPlaying();
        void pausePlaying();
        void resumePlaying();
        void seek(TimeSpan value);
    }

    public enum VideoPlayerState
    {
        Buffering,
        Playing,
        Paused,
    }
}
