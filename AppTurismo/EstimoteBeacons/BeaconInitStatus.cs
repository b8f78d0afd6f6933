using EstimoteBeacons;

namespace EstimoteBeaconsManager
{
    /// <summary>
    /// Only Success lets AppManager start monitoring. Any other status leaves the regions
    /// unmonitored.
    /// </summary>
    public enum BeaconInitStatus
    {
        Success,
        BluetoothOff,
        Unauthorized,
        Unknown
    }

    /// <summary>
    /// A ranging pass over the region.
    /// </summary>
    public class BeaconRangingInfo
    {
        public BeaconRegion Region { get; set; }
    }
}
