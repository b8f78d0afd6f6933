/*
 * Connects shared code with the native player renderer. Commands go out through the Action
 * properties that the renderer assigns, and each call is skipped while its action is still null.
 * Reports come back through Ready, Completed, setCurrentTime and the orientation methods, which
 * turn them into events. setCurrentTime merges updates from a background loop so that at most one
 * TimeChanged is queued on the main thread at a time, carrying the newest position.
 */
using System;
using AppTurismo.Interfaces;
using Xamarin.Forms;

namespace AppTurismo.Controls
{
    /// <summary>
    /// Native video surface. The platform renderer plays FileSource ("embedded://name" for a packaged video)
    /// and fills in the actions; the view reports back through Ready, Completed, setCurrentTime and the orientation calls.
    /// </summary>
    public class VideoView : View
    {
        /// <summary>
        /// A source set before the renderer assigns SourceUpdatedAction is not forwarded by this
        /// callback, but it stays readable in FileSource.
        /// </summary>
        public static readonly BindableProperty FileSourceProperty = BindableProperty.Create(nameof(FileSource), typeof(string), typeof(VideoView), null, propertyChanged: (bindable, oldValue, newValue) =>
        {
            var view = bindable as VideoView;
            if (newValue is string source && !string.IsNullOrEmpty(source))
                view.SourceUpdatedAction?.Invoke(source);
        });

        public static readonly BindableProperty AutoRotateProperty = BindableProperty.Create(nameof(AutoRotate), typeof(bool), typeof(VideoView), false);

        public string FileSource
        {
            get { return (string)GetValue(FileSourceProperty); }
            set { SetValue(FileSourceProperty, value); }
        }

        public bool AutoRotate
        {
            get { return (bool)GetValue(AutoRotateProperty); }
            set { SetValue(AutoRotateProperty, value); }
        }

        //Set by the renderer
        public Action PauseAction { get; set; }
        public Action ResumeAction { get; set; }
        public Action StopAction { get; set; }
        public Action<int> SeekAction { get; set; }
        public Action<string> SourceUpdatedAction { get; set; }

        //Events, raised on the main thread
        public event EventHandler VideoReady, VideoCompleted;
        public event EventHandler<VideoPlayerPosition> TimeChanged;
        public event EventHandler<bool> OrientationChanged;

        /// <summary>
        /// Guards lastPosition and timePending, which both the renderer's loop thread and the main
        /// thread read and write.
        /// </summary>
        readonly object timeLock = new object();
        VideoPlayerPosition lastPosition;
        /// <summary>
        /// True while a main-thread callback is queued but has not yet read lastPosition.
        /// </summary>
        bool timePending;

        public void Pause()
        {
            PauseAction?.Invoke();
        }

        public void Resume()
        {
            ResumeAction?.Invoke();
        }

        public void Stop()
        {
            StopAction?.Invoke();
        }

        public void Seek(int milliseconds)
        {
            SeekAction?.Invoke(milliseconds);
        }

        public void Ready()
        {
            Device.BeginInvokeOnMainThread(() => VideoReady?.Invoke(this, EventArgs.Empty));
        }

        public void Completed()
        {
            Device.BeginInvokeOnMainThread(() => VideoCompleted?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Called by the renderer's time loop (not on the main thread); times in milliseconds
        /// </summary>
        public void setCurrentTime(int current, int duration)
        {
            lock (timeLock)
            {
                // Repeated ticks are dropped. For example, if the loop reports 1000 of 60000
                // twice, only one update follows.
                if (lastPosition != null && lastPosition.current.TotalMilliseconds == current && lastPosition.total.TotalMilliseconds == duration)
                    return;
                lastPosition = new VideoPlayerPosition(TimeSpan.FromMilliseconds(current), TimeSpan.FromMilliseconds(duration));
                // A callback is already queued and will read the position just stored, so no
                // second one is posted.
                if (timePending)
                    return;
                timePending = true;
            }
            // Posted outside the lock, so the lock is not held while queuing.
            Device.BeginInvokeOnMainThread(() =>
            {
                VideoPlayerPosition position;
                lock (timeLock)
                {
                    position = lastPosition;
                    // The flag is cleared under the same lock as the read. A tick arriving after
                    // this point queues a new callback, so no update is lost.
                    timePending = false;
                }
                TimeChanged?.Invoke(this, position);
            });
        }

        public void SetAsLandscape()
        {
            // Unlike Ready and Completed, this event is raised directly on the caller's thread.
            OrientationChanged?.Invoke(this, true);
        }

        public void SetAsPortrait()
        {
            OrientationChanged?.Invoke(this, false);
        }
    }
}
