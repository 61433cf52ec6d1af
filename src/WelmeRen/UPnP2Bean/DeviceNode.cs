using OpenSource.UPnP;

namespace WelmeRen.UPnP2Bean
{
    /// <summary>
    /// Wraps an OpenSource.UPnP.UPnPDevice for display in a TreeView, with DND
    /// and checkable feature.
    /// </summary>
    public class DeviceNode : UPnPNode
    {
        /// <summary>
        /// Constructs a DeviceNode based on a given device.
        /// </summary>
        /// <param name="device">The device to be represented by the node.</param>
        public DeviceNode(UPnPDevice device)
        {
            this.Text = device.ToString();
            this.ImageIndex = this.SelectedImageIndex = 1;
            this.pane = new DevicePane(device);
            this.Tag = device;
            // uri holds the device's description location URL.
            this.uri = device.LocationURL;
            // Devices start unchecked.
            this.Checked = false;

            // Service child nodes are built once here, so the node only shows services present
            // when it was created.
            foreach (UPnPService service in device.Services)
                this.Nodes.Add(new ServiceNode(service));
        }
    }
}
