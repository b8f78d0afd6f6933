using System;
using Newtonsoft.Json;

namespace AppTurismo.ServerAdapters.GpsTrackers
{
    /// <summary>
    /// Ultima posizione nota di un tracker GPS (navetta)
    /// </summary>
    public class Positions
    {
        [JsonProperty("deviceId")]
        public int DeviceId { get; set; }

        [JsonProperty("latitude")]
        public double Latitude { get; set; }

        [JsonProperty("longitude")]
        public double Longitude { get; set; }

        /// <summary>
        /// Nullable, so a position reported without a fix time deserializes as null rather than a
        /// default date.
        /// </summary>
        [JsonProperty("fixTime")]
        public DateTimeOffset? FixTime { get; set; }
    }

    /// <summary>
    /// Tracker GPS registrato sul server delle navette
    /// </summary>
    public class Devices
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
