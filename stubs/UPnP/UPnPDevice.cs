// Stand-in for the OpenSource.UPnP stack, which no registry serves: the devices started in
// this process are the whole network. Synchronous, no sockets; only the members the library calls.
using System;
using System.Collections.Generic;

namespace OpenSource.UPnP
{
    public class UPnPDevice
    {
        /// <summary>The started devices: what a control point of this process can find.</summary>
        internal static readonly List<UPnPDevice> Started = new List<UPnPDevice>();
        private static int lastPort = 50000;
        private readonly List<UPnPService> services = new List<UPnPService>();

        public string UniqueDeviceName;
        public string FriendlyName;
        public string Manufacturer;
        public string ManufacturerURL;
        public string ModelName;
        public string ModelDescription;
        public string ModelNumber;
        public bool HasPresentation;
        public string DeviceURN;

        public Uri BaseURL { get; private set; }
        public string LocationURL { get; private set; }

        public UPnPService[] Services
        {
            get { return services.ToArray(); }
        }

        /// <summary>
        /// This stub ignores the expiration, version and web root. The OpenSource.UPnP stack uses
        /// the expiration and version in the device's advertisements and description.
        /// </summary>
        public static UPnPDevice CreateRootDevice(int expiration, double version, string webRoot)
        {
            UPnPDevice device = new UPnPDevice();
            device.UniqueDeviceName = "uuid:" + Guid.NewGuid();
            return device;
        }

        public void AddService(UPnPService service)
        {
            service.ParentDevice = this;
            services.Add(service);
        }

        public UPnPService GetService(string serviceID)
        {
            return services.Find(s => s.ServiceID == serviceID);
        }

        public void StartDevice()
        {
            StartDevice(0);
        }

        public void StartDevice(int port)
        {
            BaseURL = new Uri("http://localhost:" + (port == 0 ? ++lastPort : port) + "/");
            LocationURL = BaseURL + UniqueDeviceName.Substring(5) + "/description.xml";
            Started.Add(this);
            UPnPSmartControlPoint.Announce(this);
        }

        public void StopDevice()
        {
            Started.Remove(this);
            UPnPSmartControlPoint.Withdraw(this);
        }

        public override string ToString()
        {
            return FriendlyName;
        }
    }
}
