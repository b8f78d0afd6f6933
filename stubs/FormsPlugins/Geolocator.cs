// Stand-in for Xam.Plugin.Geolocator: the GPS fix is the host's APPTURISMO_GPS="lat,lon"; unset or malformed = no fix (the task fails).
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorImplementation();

        class GeolocatorImplementation : IGeolocator
        {
            public bool IsGeolocationAvailable => true;

            public bool IsGeolocationEnabled => Read() != null;

            /// <summary>
            /// Timeout, token and includeHeading are ignored, because this stub reads
            /// APPTURISMO_GPS at once; the real plugin waits for a GPS fix up to the timeout.
            /// </summary>
            public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
            {
                var position = Read();
                return position != null ? Task.FromResult(position) : Task.FromException<Position>(new InvalidOperationException("No position available"));
            }

            static Position Read()
            {
                var parts = (Environment.GetEnvironmentVariable("APPTURISMO_GPS") ?? "").Split(',');
                if (parts.Length == 2
                    && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                    return new Position { Latitude = lat, Longitude = lon };
                return null;
            }
        }
    }
}
