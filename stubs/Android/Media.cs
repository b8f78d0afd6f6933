// Stand-in for Mono.Android's Android.Media.MediaPlayer: a device that plays nothing but walks the real states and listener
// order: SetDataSource, PrepareAsync -> OnPrepared (a movie: its length from its header) or, unreadable, OnCompletion at once
// (an error with no error listener); Start -> OnCompletion when its length has played. Listeners run on the creating thread's queue.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        static readonly HttpClient Http = new HttpClient();

        readonly SynchronizationContext looper = SynchronizationContext.Current ?? PlatformHooks.MainContext;
        IOnPreparedListener preparedListener;
        IOnCompletionListener completionListener;
        string source;
        string state = "Idle";
        int position, duration, generation;
        long startedAt;

        public bool IsPlaying => state == "Started";
        public int Duration => Check() && duration > 0 ? duration : 0;
        // The device reports its position in whole seconds while playing.
        public int CurrentPosition => Check() && IsPlaying ? (int)Math.Min(duration, position + (Environment.TickCount64 - startedAt) / 1000 * 1000) : position;
        /// <summary>
        /// Always 0 here because no video is decoded, whereas Android reports the video's size once
        /// prepared.
        /// </summary>
        public int VideoWidth => 0;
        public int VideoHeight => 0;

        public void SetOnPreparedListener(IOnPreparedListener listener) => preparedListener = listener;

        public void SetOnCompletionListener(IOnCompletionListener listener) => completionListener = listener;

        /// <summary>
        /// The surface is ignored because nothing is drawn, whereas Android renders the video's
        /// frames onto it.
        /// </summary>
        public void SetSurface(Android.Views.Surface surface)
        {
        }

        public void SetDataSource(string path)
        {
            Require("Idle");
            source = path;
            state = "Initialized";
        }

        public void SetDataSource(Android.Content.Context context, Android.Net.Uri uri)
        {
            var text = uri.ToString();
            var prefix = "android.resource://" + context.PackageName + "/raw/";
            if (text.StartsWith(prefix))
            {
                var raw = Path.Combine(AppContext.BaseDirectory, "Resources", "raw");
                var name = text.Substring(prefix.Length);
                text = Directory.Exists(raw) ? Array.Find(Directory.GetFiles(raw), f => Path.GetFileNameWithoutExtension(f) == name) ?? text : text;
            }
            SetDataSource(text);
        }

        public void PrepareAsync()
        {
            Require("Initialized", "Stopped");
            state = "Preparing";
            var g = generation;
            Task.Run(async () =>
            {
                int length;
                try
                {
                    length = Length(source.StartsWith("http://") || source.StartsWith("https://") ? await Http.GetByteArrayAsync(source)
                        : File.ReadAllBytes(source.StartsWith("file://") ? new Uri(source).LocalPath : source));
                }
                catch (Exception)
                {
                    length = 0;
                }
                looper.Post(_ => Prepared(g, length), null);
            });
        }

        // The movie's length in ms from its header (mvhd: timescale, duration); 0 when the file is no movie.
        static int Length(byte[] file)
        {
            var i = file.AsSpan().IndexOf("mvhd"u8);
            // Only MP4 and QuickTime files carry an mvhd box, so audio such as MP3, which Android
            // plays, gets length 0 here and the player ends in the error state.
            if (i < 4)
                return 0;
            var v1 = file[i + 4] == 1;
            var timescale = BinaryPrimitives.ReadUInt32BigEndian(file.AsSpan(i + (v1 ? 24 : 16)));
            var ticks = v1 ? BinaryPrimitives.ReadUInt64BigEndian(file.AsSpan(i + 28)) : BinaryPrimitives.ReadUInt32BigEndian(file.AsSpan(i + 20));
            return timescale == 0 ? 0 : (int)(ticks * 1000 / timescale);
        }

        void Prepared(int g, int length)
        {
            if (g != generation || state != "Preparing")
            {
                return;
            }
            if (length > 0)
            {
                state = "Prepared";
                duration = length;
                position = 0;
                preparedListener?.OnPrepared(this);
            }
            else
            {
                state = "Error";
                completionListener?.OnCompletion(this);
            }
        }

        public void Start()
        {
            if (!Allowed("Prepared", "Started", "Paused", "PlaybackCompleted"))
            {
                return;
            }
            if (state == "PlaybackCompleted")
            {
                position = 0;
            }
            if (state != "Started")
            {
                state = "Started";
                Schedule();
            }
        }

        public void Pause()
        {
            if (Allowed("Started", "Paused"))
            {
                position = CurrentPosition;
                state = "Paused";
                generation++;
            }
        }

        public void SeekTo(int msec)
        {
            if (!Allowed("Prepared", "Started", "Paused", "PlaybackCompleted"))
            {
                return;
            }
            position = Math.Clamp(msec, 0, duration);
            if (IsPlaying)
            {
                Schedule();
            }
        }

        public void Stop()
        {
            if (Allowed("Prepared", "Started", "Paused", "Stopped", "PlaybackCompleted"))
            {
                position = CurrentPosition;
                state = "Stopped";
                generation++;
            }
        }

        public void Reset()
        {
            Check();
            state = "Idle";
            source = null;
            position = duration = 0;
            generation++;
        }

        public void Release()
        {
            state = "End";
            generation++;
        }

        void Schedule()
        {
            startedAt = Environment.TickCount64;
            var g = ++generation;
            Task.Delay(duration - position).ContinueWith(_ => looper.Post(__ =>
            {
                if (g == generation && IsPlaying)
                {
                    position = duration;
                    state = "PlaybackCompleted";
                    completionListener?.OnCompletion(this);
                }
            }, null));
        }

        bool Check()
        {
            if (state == "End")
            {
                throw new Java.Lang.IllegalStateException("MediaPlayer was released");
            }
            return true;
        }

        // A call in a wrong state is an error: with no error listener, OnCompletion follows unless the player is reset first.
        bool Allowed(params string[] states)
        {
            Check();
            if (Array.IndexOf(states, state) >= 0)
            {
                return true;
            }
            state = "Error";
            var g = ++generation;
            looper.Post(_ =>
            {
                if (g == generation)
                {
                    completionListener?.OnCompletion(this);
                }
            }, null);
            return false;
        }

        void Require(params string[] states)
        {
            Check();
            if (Array.IndexOf(states, state) < 0)
            {
                throw new Java.Lang.IllegalStateException("MediaPlayer called in state " + state);
            }
        }

        public interface IOnPreparedListener
        {
            void OnPrepared(MediaPlayer mp);
        }

        public interface IOnCompletionListener
        {
            void OnCompletion(MediaPlayer mp);
        }
    }
}
