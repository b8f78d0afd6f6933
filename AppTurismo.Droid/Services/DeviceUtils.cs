using Android.Content;
using AppTurismo.Droid.Services;
using AppTurismo.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(DeviceUtils))]
namespace AppTurismo.Droid.Services
{
    /// <summary>
    /// What the device can do: background monitoring, and which URI schemes an installed app opens.
    /// </summary>
    public class DeviceUtils : IDeviceUtils
    {
        public bool BackgroundActivitySupported => true;

        public bool CanOpenUri(string uri)
        {
            // True only when some installed activity handles ACTION_VIEW for the URI; a null URI
            // gives false.
            return uri != null && new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)).ResolveActivity(Forms.Context.PackageManager) != null;
        }
    }
}
