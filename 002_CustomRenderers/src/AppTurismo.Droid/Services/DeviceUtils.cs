using System;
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
        private static readonly string[] s_handledSchemes = { "http", "https", "tel", "mailto", "geo" };

        public bool BackgroundActivitySupported => true;

        public bool CanOpenUri(string uri)
        {
            var scheme = uri == null ? null : Android.Net.Uri.Parse(uri).Scheme;
            return scheme != null && Array.IndexOf(s_handledSchemes, scheme.ToLowerInvariant()) >= 0;
        }
    }
}
