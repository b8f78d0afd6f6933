// Stand-in for Xam.Plugin.ExternalMaps: NavigateTo hands a geo: URI to the platform (PlatformHooks.OpenUri; the host prints it).
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.ExternalMaps.Abstractions;
using Xamarin.Forms.Internals;

namespace Plugin.ExternalMaps.Abstractions
{
    public enum NavigationType
    {
        Default
    }

    public interface IExternalMaps
    {
        Task<bool> NavigateTo(string name, double latitude, double longitude, NavigationType navigationType = NavigationType.Default);
    }
}

namespace Plugin.ExternalMaps
{
    public static class CrossExternalMaps
    {
        public static IExternalMaps Current { get; } = new ExternalMapsImplementation();

        class ExternalMapsImplementation : IExternalMaps
        {
            public Task<bool> NavigateTo(string name, double latitude, double longitude, NavigationType navigationType = NavigationType.Default)
            {
                var open = PlatformHooks.OpenUri;
                // With no host OpenUri hook this stub returns false and opens nothing, while the
                // real plugin launches the device's maps app.
                if (open == null)
                    return Task.FromResult(false);
                open(new Uri(string.Format(CultureInfo.InvariantCulture, "geo:{0},{1}?q={2}", latitude, longitude, Uri.EscapeDataString(name ?? ""))));
                return Task.FromResult(true);
            }
        }
    }
}
