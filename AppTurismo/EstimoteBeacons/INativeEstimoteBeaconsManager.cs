/*
 * Defines a platform beacon service. StartService reports an initialization status, and lists of
 * regions are then passed in to start or stop monitoring and ranging. Results come back through
 * the region enter, region exit and ranging events.
 */
using System;
using System.Collections.Generic;
using EstimoteBeaconsManager;

namespace EstimoteBeacons
{
    public interface INativeEstimoteBeaconsManager
    {
        System.Threading.Tasks.Task<BeaconInitStatus> StartService(bool backgroundMonitoring);
        event EventHandler<BeaconRegion> OnEnteredRegion;
        event EventHandler<BeaconRegion> OnExitedRegion;
        event EventHandler<BeaconRangingInfo> OnRanging;
        void startMonitoring(List<BeaconRegion> regions);
        void stopMonitoring(List<BeaconRegion> regions);
        void startRanging(List<BeaconRegion> regions);
        void stopRanging(List<BeaconRegion> regions);
    }
}
