/*
 * Read-only panel showing a UPnP device's base URL, friendly name, device URN and unique device
 * name. The device constructor chains to the parameterless one first, so the boxes exist before
 * being filled.
 */
using OpenSource.UPnP;
using OpenSource.Utilities;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeRen.UPnP2Bean {
    public class DevicePane : System.Windows.Forms.UserControl {

        private TextBox UDNTextBox;
        private Label baseURLLabel;
        private TextBox deviceURNTextBox;
        private Label deviceURNLabel;
        private TextBox friendlyNameTextBox;
        private TextBox baseURLTextBox;
        private Label UDNLabel;
        private Label friendlyNameLabel;

        public DevicePane() {
            InitializeComponent();
            // Fixed offset of the pane within whatever parent control hosts it.
            Location = new Point(8, 16);
        }
        public DevicePane(UPnPDevice d) : this() {
            baseURLTextBox.Text = d.BaseURL.ToString();
            friendlyNameTextBox.Text = d.FriendlyName;
            deviceURNTextBox.Text = d.DeviceURN;
            UDNTextBox.Text = d.UniqueDeviceName;
        }
        private void InitializeComponent() {
            friendlyNameLabel = new Label();
            UDNLabel = new Label();
            baseURLTextBox = new TextBox();
            friendlyNameTextBox = new TextBox();
            deviceURNLabel = new Label();
            deviceURNTextBox = new TextBox();
            baseURLLabel = new Label();
            UDNTextBox = new TextBox();

            SuspendLayout();
                // friendlyNameLabel
                friendlyNameLabel.Location = new Point(200, 0);
                friendlyNameLabel.Name = "friendlyNameLabel";
                friendlyNameLabel.Size = new Size(176, 16);
                friendlyNameLabel.TabIndex = 2;
                friendlyNameLabel.Text = "Friendly Name";
                // UDNLabel
                UDNLabel.Location = new Point(0, 80);
                UDNLabel.Name = "UDNLabel";
                UDNLabel.Size = new Size(176, 16);
                UDNLabel.TabIndex = 6;
                UDNLabel.Text = "Unique Device Name";
                // baseURLTextBox
                baseURLTextBox.Enabled = false;
                baseURLTextBox.Location = new Point(0, 16);
                baseURLTextBox.Name = "baseURLTextBox";
                baseURLTextBox.Size = new Size(184, 20);
                baseURLTextBox.TabIndex = 0;
                baseURLTextBox.Text = "";
                // friendlyNameTextBox
                friendlyNameTextBox.Enabled = false;
                friendlyNameTextBox.Location = new Point(200, 16);
                friendlyNameTextBox.Name = "friendlyNameTextBox";
                friendlyNameTextBox.Size = new Size(184, 20);
                friendlyNameTextBox.TabIndex = 3;
                friendlyNameTextBox.Text = "";
                // deviceURNLabel
                deviceURNLabel.Location = new Point(0, 40);
                deviceURNLabel.Name = "deviceURNLabel";
                deviceURNLabel.Size = new Size(176, 16);
                deviceURNLabel.TabIndex = 4;
                deviceURNLabel.Text = "Device URN";
                // deviceURNTextBox
                deviceURNTextBox.Enabled = false;
                deviceURNTextBox.Location = new Point(0, 56);
                deviceURNTextBox.Name = "deviceURNTextBox";
                deviceURNTextBox.Size = new Size(384, 20);
                deviceURNTextBox.TabIndex = 5;
                deviceURNTextBox.Text = "";
                // baseURLLabel
                baseURLLabel.Location = new Point(0, 0);
                baseURLLabel.Name = "baseURLLabel";
                baseURLLabel.Size = new Size(176, 16);
                baseURLLabel.TabIndex = 1;
                baseURLLabel.Text = "Base URL";
                // UDNTextBox
                UDNTextBox.Enabled = false;
                UDNTextBox.Location = new Point(0, 96);
                UDNTextBox.Name = "UDNTextBox";
                UDNTextBox.Size = new Size(384, 20);
                UDNTextBox.TabIndex = 7;
                UDNTextBox.Text = "";
                // DevicePane
                Controls.Add(UDNTextBox);
                Controls.Add(UDNLabel);
                Controls.Add(deviceURNTextBox);
                Controls.Add(deviceURNLabel);
                Controls.Add(friendlyNameTextBox);
                Controls.Add(friendlyNameLabel);
                Controls.Add(baseURLLabel);
                Controls.Add(baseURLTextBox);
                Name = "DevicePane";
            Size = new Size(392, 184);
            ResumeLayout(false);
        }

    }

}
