/*
 * Plays a VideoView element on Android through a MediaPlayer that draws onto a TextureView inside
 * a RelativeLayout. When an element is attached, the renderer wires the element's pause, resume,
 * seek, stop and source actions to its own handlers. The player is created once the texture's
 * surface is available and prepared asynchronously. OnPrepared then starts playback, sets _ready
 * and launches a loop that reports the position. _ready and _stopped gate every control request.
 * Destroying the surface releases the player and restores portrait-only orientation. SetVideoSize
 * letterboxes the video by sizing the texture view to the video's aspect ratio within the control.
 */
using System.IO;
using System;
using Android.Content;
using Android.Media;
using Android.Views;
using AppTurismo.Controls;
using AppTurismo.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Android.Net;
using Android.OS;
using Android.Runtime;
using System.Threading.Tasks;

[assembly: ExportRenderer(typeof(VideoView), typeof(VideoViewRenderer))]
namespace AppTurismo.Droid.CustomRenderers
{
    public class VideoViewRenderer : ViewRenderer<VideoView, RelativeLayout>, MediaPlayer.IOnPreparedListener, Android.Views.TextureView.ISurfaceTextureListener, MediaPlayer.IOnCompletionListener
    {
        TextureView _textureView;
        VideoView _videoView;
        string _videoPath;
        MediaPlayer _mediaPlayer;
        Surface _surface;
        /// <summary>
        /// Control size stored in portrait terms, with width as the shorter side whenever it is
        /// captured in landscape.
        /// </summary>
        int _screenHeight, _screenWidth;
        /// <summary>
        /// _ready is true only from OnPrepared until a stop, source change or surface destruction;
        /// _stopped marks a player that needs preparing again before it can resume.
        /// </summary>
        bool _ready, _stopped;

        public VideoViewRenderer(Context context) : base(context)
        {
            

        }

        protected override void OnElementChanged(ElementChangedEventArgs<VideoView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
                return;

            _videoView = e.NewElement;
            // The element calls these delegates, so its playback commands reach this renderer's
            // player.
            _videoView.PauseAction = _videoView_PauseRequested;
            _videoView.ResumeAction = _videoView_ResumeRequested;
            _videoView.SeekAction = _videoView_SeekRequested;
            _videoView.StopAction = _videoView_StopRequested;
            _videoView.SourceUpdatedAction = _videoView_SourceUpdated;

            _videoPath = _videoView.FileSource;

            _textureView = new TextureView(Context);
            _textureView.SurfaceTextureListener = this;

            RelativeLayout rl = new RelativeLayout(Context);
            rl.SetHorizontalGravity(GravityFlags.CenterHorizontal);
            rl.SetVerticalGravity(GravityFlags.CenterVertical);
            rl.AddView(_textureView);

            SetNativeControl(rl);
            // Control requests are ignored until OnPrepared sets this.
            _ready = false;

            // While an auto-rotating video is shown, the sensor may pick any orientation; surface
            // destruction restricts it to portrait again.
            if(_videoView.AutoRotate)
            {
                SetOrientation(false);
            }

            if (_textureView.IsAvailable)
            {
                // If the TextureView already exists, then immediately start the video now by 
                // calling our OnSurfaceTextureAvailable handler.
                OnSurfaceTextureAvailable(_textureView.SurfaceTexture, _textureView.Width, _textureView.Height);
            }
        }

        /// <summary>
        /// Seeks arriving before preparation are dropped, not queued.
        /// </summary>
        void _videoView_SeekRequested(int value)
        {
            if (_mediaPlayer != null && _ready)
            {
                SetTime(value);
            }
        }

        private void _videoView_StopRequested()
        {
            if (_mediaPlayer != null && _ready)
            {
                // After Stop the player must be prepared again, so the flags send the next resume
                // through PrepareAsync, and the element is told playback completed.
                _mediaPlayer.Stop();
                _ready = false;
                _stopped = true;
                _videoView.Completed();
            }
        }

        private void _videoView_ResumeRequested()
        {
            if (_mediaPlayer != null && _ready && !_mediaPlayer.IsPlaying)
            {
                _mediaPlayer.Start();
            }
            else if (_mediaPlayer != null && _stopped)
            {
                // A stopped player plays again only once prepared again; OnPrepared starts it
                _stopped = false;
                _mediaPlayer.PrepareAsync();
            }
        }

        /// <summary>
        /// Pausing is ignored unless the prepared player is actually playing.
        /// </summary>
        private void _videoView_PauseRequested()
        {
            if (_mediaPlayer != null && _ready && _mediaPlayer.IsPlaying)
            {
                _mediaPlayer.Pause();
            }
        }

        private void _videoView_SourceUpdated(string source)
        {
            _videoPath = source;
            // Without a player yet, OnSurfaceTextureAvailable starts the new source
            if (_mediaPlayer != null)
            {
                _ready = false;
                _stopped = false;
                // Reset returns the player to its idle state, which StartVideo needs before it can
                // set a new data source.
                _mediaPlayer.Reset();
                StartVideo();
            }
        }

        public void OnSurfaceTextureAvailable(Android.Graphics.SurfaceTexture surfaceTexture, int width, int height)
        {
            // In landscape the sides are swapped; a 1920x1080 control is stored as width 1080 and
            // height 1920.
            _screenHeight = Control.Height;
            _screenWidth = Control.Width;
            if (IsLandscape())
            {
                _screenHeight = Control.Width;
                _screenWidth = Control.Height;
            }
            // A new player is created each time a surface becomes available and bound to that
            // surface before the source is set.
            _mediaPlayer = new MediaPlayer();
            _mediaPlayer.SetOnPreparedListener(this);
            _mediaPlayer.SetOnCompletionListener(this);
            _surface = new Surface(surfaceTexture);
            _mediaPlayer.SetSurface(_surface);
            StartVideo();
        }

        /// <summary>
        /// Returning false tells the TextureView not to release the SurfaceTexture itself; only the
        /// Surface wrapper is released here.
        /// </summary>
        public bool OnSurfaceTextureDestroyed(Android.Graphics.SurfaceTexture surface)
        {
            if (_mediaPlayer != null)
            {
                _ready = false;
                _mediaPlayer.Stop();
                _mediaPlayer.Reset();
                _mediaPlayer.Release();
                _mediaPlayer = null;
                _stopped = false;
            }
            _surface?.Release();
            _surface = null;
            SetOrientation(true);
            return false;
        }

        public void OnSurfaceTextureSizeChanged(Android.Graphics.SurfaceTexture surface, int width, int height)
        {

        }

        public void OnSurfaceTextureUpdated(Android.Graphics.SurfaceTexture surface)
        {

        }

        /// <summary>
        /// Rotation 90 or 270 of the default display counts as landscape.
        /// </summary>
        public bool IsLandscape()
        {
            var windowManager = Android.App.Application.Context.GetSystemService("window").JavaCast<IWindowManager>();
            var rotation = windowManager.DefaultDisplay.Rotation;
            bool isLandscape = (rotation == SurfaceOrientation.Rotation90 || rotation == SurfaceOrientation.Rotation270);
            return isLandscape;
        }

        /// <summary>
        /// With stored sides of 1080 and 1920, landscape resizes to 1920x1080 and portrait to
        /// 1080x1920, posted to the main thread.
        /// </summary>
        protected override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            if (newConfig.Orientation == Android.Content.Res.Orientation.Landscape)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetVideoSize(Math.Max(_screenWidth, _screenHeight), Math.Min(_screenWidth, _screenHeight));
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetVideoSize(Math.Min(_screenWidth, _screenHeight), Math.Max(_screenWidth, _screenHeight));
                });

            }
        }


		/// <summary>
		/// Setting the source runs on the main thread; any failure is only logged, so _ready stays
		/// false and every control request is ignored.
		/// </summary>
		private	void StartVideo()
        {
             Device.BeginInvokeOnMainThread(() =>
             {
                   try
                     {
                            if (_videoPath.StartsWith("embedded://"))
                            {
                                string fileNameOnly = Path.GetFileNameWithoutExtension(_videoPath.Replace("embedded://", ""));
                                string resourcePath = "android.resource://" + Context.PackageName + "/" + "raw" + "/" + fileNameOnly;
                                _mediaPlayer.SetDataSource(Context, Android.Net.Uri.Parse(resourcePath));
                            }
							else
                            {
                                // Any other path is passed to the player unchanged.
                                _mediaPlayer.SetDataSource(_videoPath);
                            }

                            _mediaPlayer.PrepareAsync();
							
                     }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine("Starting Video failed: {0}", ex.Message);
                        }
                    });
					
		   

		}

        private void SetOrientation(bool portraitOnly)
        {

            // The context is expected to be the app's MainActivity.
            var formsActivity = Context as MainActivity;
            if (portraitOnly)
            {
                // SensorPortrait allows either portrait direction, while Sensor allows all four
                // orientations.
                formsActivity.RequestedOrientation = Android.Content.PM.ScreenOrientation.SensorPortrait;
            }
            else
            {
                formsActivity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Sensor;
            }
        }

        async Task UpdateTime()
        {
            // Only a prepared player may be asked its duration, else it falls into its error state: the loop ends
            // when the player is stopped, reset or released, and OnPrepared starts it again
            while (_mediaPlayer != null && _ready)
            {
                // A zero or negative duration, such as a stream of unknown length, is reported as
                // 0 of 0.
                if (_mediaPlayer.Duration > 0)
                {
                    var currentTime = _mediaPlayer.CurrentPosition;
                    var duration = _mediaPlayer.Duration;
                    _videoView.setCurrentTime(currentTime, duration);
                }
                else
                {
                    _videoView.setCurrentTime(0, 0);
                }

                // A 15 ms delay gives about 66 position updates per second.
                await Task.Delay(15);
            }

        }

        private void SetTime(int t)
        {
            // Positions are in milliseconds; a seek to the current position is skipped.
            if (_mediaPlayer.CurrentPosition != t)
            {
                _mediaPlayer.SeekTo(t);
            }
        }

        /// <summary>
        /// The element's Ready is called right away, before the posted block that starts the video
        /// has run.
        /// </summary>
        public void OnPrepared(MediaPlayer mediaPlayer)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // A surface destroyed meanwhile has released this player
                if (_mediaPlayer != mediaPlayer)
                    return;

                // Start the video
                _mediaPlayer.Start();

                // The size is read again, unswapped, because the control may have been laid out
                // since the surface appeared.
                _screenHeight = Control.Height;
                _screenWidth = Control.Width;

                // Update aspect ratio to maintain aspect ratio of the video
                SetVideoSize(_screenWidth, _screenHeight);

                _ready = true;

                // The position loop runs off the main thread and ends by itself once _ready turns
                // false.
                Task.Run(UpdateTime);

            });
            _videoView.Ready();


        }

        /// <summary>
        /// Natural end of playback reports the same Completed event as a stop request.
        /// </summary>
        public void OnCompletion(MediaPlayer mediaPlayer)
        {
            _videoView.Completed();
        }

        /// <summary>
        /// The two sides are first ordered to match the display orientation, then the video is
        /// fitted inside them. In portrait, a 1080x1920 view with a 1920x1080 video has a video
        /// aspect of 1.78 against a view aspect of 0.56, giving 1080x607. Equal aspects take the
        /// else branch and fill the height. Any exception is swallowed, and the resize is then
        /// skipped.
        /// </summary>
        private void SetVideoSize(int currentViewWidth, int currentViewHeight)
        {
            try
            {
                int _vWidth, _vHeight;
                if (IsLandscape())
                {
                        _vWidth = Math.Max(currentViewWidth, currentViewHeight);
                        _vHeight = Math.Min(currentViewHeight, currentViewWidth);

                    if (_videoView != null)
                    {
                        _videoView.SetAsLandscape();

                    }
                }
                else
                {
                        _vHeight = Math.Max(currentViewWidth, currentViewHeight);
                        _vWidth = Math.Min(currentViewHeight, currentViewWidth);

                    if (_videoView != null)
                    {
                        _videoView.SetAsPortrait();

                    }
                }

                currentViewWidth = _vWidth;
                currentViewHeight = _vHeight;


				var videoWidth = (float)_mediaPlayer.VideoWidth;
				var videoHeight = (float)_mediaPlayer.VideoHeight;
				var viewWidth = (float)currentViewWidth;
				var viewHeight = (float)currentViewHeight;

				var videoAspect = videoWidth / videoHeight;
				var viewAspect = viewWidth / viewHeight;
                

                var lp = _textureView.LayoutParameters;

                if (videoAspect > viewAspect)
                {
                    lp.Width = currentViewWidth;
                    lp.Height = (int)(currentViewWidth / videoAspect);
                }
                else
                {
                    lp.Height = currentViewHeight;
                    lp.Width = (int)(videoAspect * currentViewHeight);
                }

                _textureView.LayoutParameters = lp;

            }
            catch
            {

            }
        }

        
    }
}
