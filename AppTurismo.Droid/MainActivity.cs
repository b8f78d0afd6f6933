/*
 * The Android entry activity. It initialises Xamarin.Forms, stores the display size and density in
 * ScreenSize for shared code, and then loads App with a platform initializer that registers
 * nothing. A fresh launch and a new intent delivered to the running activity both pass their
 * intent to OpenNotificationZone, which hands a non-empty "zone" extra to
 * App.StartedFromNotification.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AppTurismo.Utility;
using Prism;
using Prism.Ioc;

namespace AppTurismo.Droid
{
    /// <summary>
    /// Because of SingleTop, a notification tap that reaches a running instance arrives in
    /// OnNewIntent instead of creating a new activity. The listed configuration changes keep
    /// rotation and resizing from restarting it.
    /// </summary>
    [Activity(Label = "AppTurismo", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public const string NotificationZoneExtra = "zone";

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);
            var metrics = Resources.DisplayMetrics;
            // These values are in physical pixels. ScreenScaling and ScreenDensity both receive
            // the same density factor, for example 2.0 on a 2x screen.
            ScreenSize.ScreenWidth = metrics.WidthPixels;
            ScreenSize.ScreenHeight = metrics.HeightPixels;
            ScreenSize.ScreenScaling = metrics.Density;
            ScreenSize.ScreenDensity = metrics.Density;
            LoadApplication(new App(new AndroidInitializer()));
            // This runs after LoadApplication, so App is set up before StartedFromNotification can
            // be called.
            OpenNotificationZone(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            OpenNotificationZone(intent);
        }

        /// <summary>
        /// A tapped notification starts or resumes the activity with the zone of its beacon in the extra "zone".
        /// </summary>
        private void OpenNotificationZone(Intent intent)
        {
            // The intent can be null, and a missing extra gives null; both cases, like an empty
            // string, are skipped.
            var zone = intent?.GetStringExtra(NotificationZoneExtra);
            if (!string.IsNullOrEmpty(zone))
                App.StartedFromNotification(zone);
        }
    }

    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register any platform specific implementations
        }
    }
}
