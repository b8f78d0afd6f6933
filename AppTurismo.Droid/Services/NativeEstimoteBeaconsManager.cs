/*
 * Keeps the monitored beacon regions of each manager instance and turns reported beacon sightings
 * into enter and exit events. StartService registers the instance in a shared static list.
 * ReportBeacon then runs on the main thread and compares each registered manager's monitored
 * regions with the beacon heard. It raises all exit events before any enter events and keeps
 * m_inside as the set of regions the device is currently within. The ranging methods have empty
 * bodies, and this class does not raise OnRanging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppTurismo.Droid.Services;
using EstimoteBeacons;
using EstimoteBeaconsManager;
using Xamarin.Forms;

[assembly: Dependency(typeof(NativeEstimoteBeaconsManager))]
namespace AppTurismo.Droid.Services
{
    /// <summary>
    /// Monitors beacon regions. The beacon heard comes from the device (stand-in: the host calls <see cref="ReportBeacon"/>).
    /// </summary>
    public class NativeEstimoteBeaconsManager : INativeEstimoteBeaconsManager
    {
        /// <summary>
        /// Shared by all instances and locked on itself, both when adding in StartService and when
        /// ReportBeacon copies it.
        /// </summary>
        private static readonly List<NativeEstimoteBeaconsManager> s_managers = new List<NativeEstimoteBeaconsManager>();
        private readonly List<BeaconRegion> m_monitored = new List<BeaconRegion>();
        /// <summary>
        /// Always a subset of m_monitored: the regions matched by the beacon reported last.
        /// </summary>
        private readonly List<BeaconRegion> m_inside = new List<BeaconRegion>();

        public event EventHandler<BeaconRegion> OnEnteredRegion;
        public event EventHandler<BeaconRegion> OnExitedRegion;
        public event EventHandler<BeaconRangingInfo> OnRanging;

        public Task<BeaconInitStatus> StartService(bool backgroundMonitoring)
        {
            lock (s_managers)
            {
                // Calling StartService twice keeps a single entry, so each report reaches a
                // manager once.
                if (!s_managers.Contains(this))
                    s_managers.Add(this);
            }
            return Task.FromResult(BeaconInitStatus.Success);
        }

        public void startMonitoring(List<BeaconRegion> regions)
        {
            // Regions already in the list, by the region type's equality, are not added again.
            m_monitored.AddRange(regions.Except(m_monitored));
        }

        public void stopMonitoring(List<BeaconRegion> regions)
        {
            m_monitored.RemoveAll(regions.Contains);
            // Stopping monitoring also forgets that the device was inside the region, and
            // OnExitedRegion is not raised for it.
            m_inside.RemoveAll(regions.Contains);
        }

        public void startRanging(List<BeaconRegion> regions)
        {
        }

        public void stopRanging(List<BeaconRegion> regions)
        {
        }

        /// <summary>
        /// Stand-in only: the device now hears the beacon uuid/major/minor (null uuid: none). Raises OnExitedRegion for the
        /// monitored regions left, then OnEnteredRegion for those entered, on the main thread.
        /// </summary>
        public static void ReportBeacon(string uuid, ushort major, ushort minor)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                NativeEstimoteBeaconsManager[] managers;
                lock (s_managers)
                {
                    // Iterating a snapshot means the lock is not held while event handlers run.
                    managers = s_managers.ToArray();
                }
                foreach (var manager in managers)
                {
                    // Null Major or Minor acts as a wildcard, and the UUID comparison ignores
                    // case. For example, a region with UUID U, Major 5 and Minor null matches
                    // beacons (U,5,7) and (U,5,9) but not (U,6,7). A null uuid matches nothing, so
                    // every region the device was inside is exited.
                    var now = manager.m_monitored.Where(r => uuid != null && string.Equals(r.Uuid, uuid, StringComparison.OrdinalIgnoreCase)
                        && (r.Major == null || r.Major == major) && (r.Minor == null || r.Minor == minor)).ToList();
                    // ToList materialises the lazy Except before the loop changes m_inside.
                    foreach (var region in manager.m_inside.Except(now).ToList())
                    {
                        manager.m_inside.Remove(region);
                        manager.OnExitedRegion?.Invoke(manager, region);
                    }
                    foreach (var region in now.Except(manager.m_inside).ToList())
                    {
                        manager.m_inside.Add(region);
                        manager.OnEnteredRegion?.Invoke(manager, region);
                    }
                }
            });
        }
    }
}
