// Stand-in for Mono.Android's Android.App/Content/OS/Net/Util: the activity lifecycle, its intents and the device's context, assets and screen.
using System;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
        public LaunchMode LaunchMode { get; set; }
    }

    public class Application : Context
    {
        /// <summary>
        /// Set by PerformCreate to the last activity created, whereas on Android this holds the
        /// application's context rather than an activity.
        /// </summary>
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public bool IsFinishing { get; private set; }
        public Intent Intent { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// Only marks the activity as finishing. On Android the activity is then also paused,
        /// stopped and destroyed, which never happens here.
        /// </summary>
        public virtual void Finish()
        {
            IsFinishing = true;
        }

        // Stand-in only: the framework's lifecycle calls, made by the host standing for the device.
        public void PerformCreate(Bundle savedInstanceState)
        {
            Application.Context = this;
            var attribute = (ActivityAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute));
            RequestedOrientation = attribute?.ScreenOrientation ?? ScreenOrientation.Unspecified;
            OnCreate(savedInstanceState);
        }

        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        Res.AssetManager assets;

        public virtual string PackageName => GetType().Assembly.GetName().Name.ToLowerInvariant();

        public Res.AssetManager Assets => assets ??= new Res.AssetManager(Path.Combine(AppContext.BaseDirectory, "Assets"));

        public Res.Resources Resources { get; } = new Res.Resources();

        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();

        /// <summary>
        /// Gives a window manager for "window" and null for every other name, whereas Android also
        /// returns services for names such as "audio" or "connectivity".
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == "window" ? new Android.Views.WindowManager() : null;
    }
}

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        readonly System.Collections.Generic.Dictionary<string, string> extras = new System.Collections.Generic.Dictionary<string, string>();

        public Intent()
        {
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            // The action is ignored here, whereas Android keeps it and gives it back through the
            // intent's Action.
            Data = uri;
        }

        public Android.Net.Uri Data { get; }

        /// <summary>The installed app that handles the intent's data, or null.</summary>
        public string ResolveActivity(PM.PackageManager packageManager) => packageManager.AppFor(Data?.Scheme);

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
    }
}

namespace Android.Content.PM
{
    /// <summary>The apps installed on the device: a browser, the phone, a mail app and a maps app.</summary>
    public sealed class PackageManager : Java.Lang.Object
    {
        internal string AppFor(string scheme) => scheme?.ToLowerInvariant() switch
        {
            "http" or "https" => "com.android.browser",
            "tel" => "com.android.dialer",
            "mailto" => "com.android.email",
            "geo" => "com.google.android.apps.maps",
            _ => null
        };
    }
}

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        readonly string root;

        internal AssetManager(string root)
        {
            this.root = root;
        }

        public Stream Open(string fileName)
        {
            var path = Path.Combine(root, fileName);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(fileName);
            }
            return File.OpenRead(path);
        }
    }

    public sealed class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    public sealed class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        Sensor = 4,
        SensorPortrait = 7
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }
}

namespace Android.Util
{
    /// <summary>The device's screen: 720x1280 pixels at density 2 (360x640 dp), held in portrait.</summary>
    public sealed class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; } = 2f;
        public int WidthPixels { get; } = 720;
        public int HeightPixels { get; } = 1280;
    }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        N = 24,
        O = 26
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports Oreo (API 26) whatever the machine, whereas on a device this is the
            /// installed Android version.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public string Scheme => text.IndexOf(':') is int i && i > 0 ? text.Substring(0, i) : null;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}
