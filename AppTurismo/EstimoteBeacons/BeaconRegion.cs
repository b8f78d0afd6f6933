namespace EstimoteBeacons
{
    /// <summary>
    /// A region of beacons: every beacon of the UUID, or only those of the major (and minor) when given.
    /// </summary>
    public class BeaconRegion
    {
        public string Identifier { get; }
        public string Uuid { get; }
        public ushort? Major { get; }
        public ushort? Minor { get; }

        /// <summary>
        /// Null means any. BeaconDefinition.GetRegion never builds a region with a minor but no
        /// major.
        /// </summary>
        public BeaconRegion(string identifier, string uuid, ushort? major, ushort? minor)
        {
            Identifier = identifier;
            Uuid = uuid;
            Major = major;
            Minor = minor;
        }
    }
}
