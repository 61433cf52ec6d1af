// Stand-in for the OpenSource.UPnP device factory: the description at a location is the
// started device of this process whose LocationURL it is.
using System;

namespace OpenSource.UPnP
{
    public class UPnPDeviceFactory
    {
        public delegate void UPnPDeviceHandler(UPnPDeviceFactory sender, UPnPDevice device, Uri uri);
        public delegate void UPnPDeviceFailedHandler(UPnPDeviceFactory sender, Uri uri, Exception e);

        public UPnPDeviceFactory(Uri location, int maxAge, UPnPDeviceHandler onDevice, UPnPDeviceFailedHandler onFailed)
        {
            UPnPDevice device = UPnPDevice.Started.Find(d => new Uri(d.LocationURL) == location);
            if (device != null)
                onDevice(this, device, location);
            else
                onFailed(this, location, new Exception("No device at " + location));
        }

        /// <summary>Nothing is left running: the lookup is done in the constructor.</summary>
        public void Shutdown()
        {
        }
    }
}
