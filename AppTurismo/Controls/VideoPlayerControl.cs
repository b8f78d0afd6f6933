/*
 * Wraps a VideoView and a MediaControlsBar in an AbsoluteLayout. The video fills the control, and
 * the bar sits at the bottom at full width with its own height. VideoView events are passed on as
 * this control's events, and SetState keeps the bar's state in step. The bar's play, pause and
 * seek presses call the same public methods that outside callers use. Setting FileSource to a
 * non-empty value starts playback, and Playing is reported only after the view signals it is
 * ready.
 */
using System;
using AppTurismo.Controls.Video;
using AppTurismo.Interfaces;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
    /// <summary>
    /// Video player: the native VideoView with a MediaControlsBar (play/pause, timeline) at the bottom
    /// </summary>
    public class VideoPlayerControl : ContentView, IVideoPlayerView
    {
        /// <summary>
        /// Null or empty values are ignored, so clearing FileSource does not stop the current
        /// video.
        /// </summary>
        public static readonly BindableProperty FileSourceProperty = BindableProperty.Create(nameof(FileSource), typeof(string), typeof(VideoPlayerControl), null, propertyChanged: (bindable, oldValue, newValue) =>
        {
            if (newValue is string source && !string.IsNullOrEmpty(source))
                (bindable as VideoPlayerControl).startPlaying(source);
        });

        public string FileSource
        {
            get { return (string)GetValue(FileSourceProperty); }
            set { SetValue(FileSourceProperty, value); }
        }

        public event EventHandler videoCompleted;
        public event EventHandler videoSkipped;
        public event EventHandler videoStarted;
        public event EventHandler<VideoPlayerState> stateChanged;
        public event EventHandler<VideoPlayerPosition> positionChanged;
        public event EventHandler<bool> orientationChanged;

        VideoView videoView;
        MediaControlsBar controlsBar;

        public VideoPlayerControl()
        {
            // With AutoRotate on, orientation changes come back through the OrientationChanged
            // event.
            videoView = new VideoView { AutoRotate = true, BackgroundColor = Color.Black };
            controlsBar = new MediaControlsBar();

            videoView.VideoReady += (sender, e) =>
            {
                // This replaces the Buffering state that startPlaying set.
                SetState(VideoPlayerState.Playing);
                videoStarted?.Invoke(this, EventArgs.Empty);
            };
            videoView.VideoCompleted += (sender, e) =>
            {
                // A finished video is shown as Paused before videoCompleted is raised.
                SetState(VideoPlayerState.Paused);
                videoCompleted?.Invoke(this, EventArgs.Empty);
            };
            videoView.TimeChanged += (sender, position) =>
            {
                // The bar is updated before outside listeners hear of the new position.
                controlsBar.setPosition(position);
                positionChanged?.Invoke(this, position);
            };
            videoView.OrientationChanged += (sender, landscape) => orientationChanged?.Invoke(this, landscape);

            controlsBar.PressedPlay += (sender, e) => resumePlaying();
            controlsBar.PressedPause += (sender, e) => pausePlaying();
            controlsBar.PressedSeek += (sender, value) => seek(value);

            var layout = new AbsoluteLayout();
            layout.Children.Add(videoView, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // A proportional y of 1 puts the bar's bottom edge at the bottom of the control. Its
            // width is proportional, at full width, while its height comes from the bar itself.
            layout.Children.Add(controlsBar, new Rectangle(0, 1, 1, AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            Content = layout;
        }

        public void Pause()
        {
            pausePlaying();
        }

        public void startPlaying(string videoUrl)
        {
            // The state is set before the source, so listeners see Buffering before any ready
            // signal from the view.
            SetState(VideoPlayerState.Buffering);
            videoView.FileSource = videoUrl;
        }

        public void stopPlaying()
        {
            // Raises videoSkipped rather than videoCompleted and does not change the state shown
            // by the bar.
            videoView.Stop();
            videoSkipped?.Invoke(this, EventArgs.Empty);
        }

        public void pausePlaying()
        {
            videoView.Pause();
            // The state is set right after the request, without waiting for the renderer to
            // confirm it.
            SetState(VideoPlayerState.Paused);
        }

        public void resumePlaying()
        {
            videoView.Resume();
            SetState(VideoPlayerState.Playing);
        }

        public void seek(TimeSpan value)
        {
            // Converted to whole milliseconds, so fractions are dropped; for example, 90.5 s
            // becomes 90500.
            videoView.Seek((int)value.TotalMilliseconds);
        }

        void SetState(VideoPlayerState state)
        {
            controlsBar.setPlayerState(state);
            stateChanged?.Invoke(this, state);
        }
    }
}
