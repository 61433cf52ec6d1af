// Stand-in for the OpenSource.UPnP control point: it is told at once of each device started or
// stopped in this process, instead of listening on the network.
using System.Collections.Generic;

namespace OpenSource.UPnP
{
    public class UPnPSmartControlPoint
    {
        public delegate void DeviceHandler(UPnPSmartControlPoint sender, UPnPDevice device);

        public event DeviceHandler OnAddedDevice;
        public event DeviceHandler OnRemovedDevice;

        private static readonly List<UPnPSmartControlPoint> live = new List<UPnPSmartControlPoint>();
        private readonly List<UPnPDevice> known = new List<UPnPDevice>();

        public UPnPSmartControlPoint()
        {
            live.Add(this);
        }

        internal static void Announce(UPnPDevice device)
        {
            foreach (UPnPSmartControlPoint cp in live.ToArray())
                cp.Add(device);
        }

        internal static void Withdraw(UPnPDevice device)
        {
            foreach (UPnPSmartControlPoint cp in live.ToArray())
                cp.ForceDisposeDevice(device);
        }

        private void Add(UPnPDevice device)
        {
            if (known.Contains(device))
                return;
            known.Add(device);
            if (OnAddedDevice != null)
                OnAddedDevice(this, device);
        }

        /// <summary>
        /// Only devices already started in this process are re-added, and no search is sent. The
        /// library's Rescan searches the network again.
        /// </summary>
        public void Rescan()
        {
            foreach (UPnPDevice device in UPnPDevice.Started.ToArray())
                Add(device);
        }

        public void ForceDisposeDevice(UPnPDevice device)
        {
            if (known.Remove(device) && OnRemovedDevice != null)
                OnRemovedDevice(this, device);
        }
    }
}
